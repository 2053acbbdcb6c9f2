using UnityEngine;

/// <summary>
/// Emits from every particle emitter on this object and below it at once.
/// </summary>
public class CombinedParticleEmitters : MonoBehaviour
{
	public void Emit()
	{
		foreach(ParticleEmitter emitter in GetComponentsInChildren<ParticleEmitter>())
		{
			emitter.Emit();
		}
	}
}
