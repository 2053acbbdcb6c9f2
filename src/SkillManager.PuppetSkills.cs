using UnityEngine;
using static PuppetMaster;

public partial class SkillManager : MonoBehaviour
{
    void InitPuppetSkills()
    {
        // The same six-step lerp as InitAccuracySkills: step 0 is lo, step 5 is hi.
        int numSteps = 6;
        // numSteps must stay above 1, or every division by numSteps - 1 divides by zero. Each
        // value is (hi * i + lo * (5 - i)) / 5.
        puppetSkills = new PuppetSkill[numSteps];

        for (int i = 0; i < numSteps; ++i)
        {
            puppetSkills[i] = new PuppetSkill();

            float lo = 1.0f;
            float hi = 1.0f;
            // lo equals hi, so this stays 1 at every step.
            puppetSkills[i].inversemass = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 300.0f;
            hi = 600.0f;
            // Stiffness rises by 60 a step, from 300 at step 0 to 600 at step 5.
            puppetSkills[i].linearStiffness = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 0.1f;
            hi = 0.25f;
            // Damping rises by 0.03 a step, from 0.1 to 0.25.
            puppetSkills[i].linearDamping = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 1.0f;
            hi = 1.0f;
            puppetSkills[i].inverseinertia = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 300.0f;
            hi = 600.0f;
            puppetSkills[i].angularStiffness = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 0.1f;
            hi = 0.25f;
            puppetSkills[i].angularDamping = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            // Recoil kicks shrink as the player improves.
            float kick = (0.3f * i + (numSteps - i - 1) * 1.0f) / (numSteps - 1);
            // kick goes 1.0, 0.86, 0.72, 0.58, 0.44 and 0.3 over steps 0 to 5, and it scales every
            // vector below.
            puppetSkills[i].linearKick = new Vector3(0.0f, 0.0f, -0.002f) * kick;
            puppetSkills[i].linearRandom = new Vector3(0.001f, 0.001f, 0.001f) * kick;
            puppetSkills[i].angularKick = new Vector3(0.2f, 0.0f, 0.1f) * kick;
            puppetSkills[i].angularKickRandom = new Vector3(0.2f, 0.2f, 0.2f) * kick;
            puppetSkills[i].lookStep = new Vector3(0.0f, 0.004f, 0.0f) * kick;
            puppetSkills[i].lookRandom = new Vector3(0.002f, 0.002f, 0.0f) * kick;

            lo = 0.25f;
            hi = 0.1f;
            // Here lo is above hi, so the speed falls from 0.25 to 0.1.
            puppetSkills[i].poseChangeSpeed = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 0.98f;
            hi = 0.9f;
            // Sway falls from 0.98 to 0.9.
            puppetSkills[i].sway = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 0.8f;
            hi = 1.25f;
            // Rises by 0.09 a step, from 0.8 to 1.25.
            puppetSkills[i].equipSpeed = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);
        }
    }
}
