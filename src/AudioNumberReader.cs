/*
 * Speaks an integer from 0 to 99999. It splits the number into digit groups, maps each group to a
 * slot of the numbers array, and hands the resulting clip list to a coroutine that plays the clips
 * back to back. Read does its arithmetic in shared fields that each call overwrites. The clip
 * array is built at call time, though, so a later Read does not alter a sequence already playing.
 * Start runs Read once with tempNumber, and numbers needs at least 32 entries because slots up to
 * 31 are indexed.
 */
using UnityEngine;
using System.Collections;

public class AudioNumberReader : MonoBehaviour
{
	//indexes of clips inside numbers
	int andIndex = 30;
	int hundredIndex = 28;
	
	public AudioClip[] numbers;
	AudioClip[] readClip;
	/// <summary>
	/// Value spoken once from Start, so set it before the object starts.
	/// </summary>
	public int tempNumber;
	string readString;
	int readInt;
	
	int ones;
	int tens;
	int hundreds;
	int thousands;
	int tenthousands;
	
	int tenthousandsIndex;
	int tensIndex;
	int index;
	
	Transform gameObjectTransform;
	// Use this for initialization
	void Start ()
	{
		Read(tempNumber);
		
	}
	
	/// <summary>
	/// Negative input indexes numbers out of range and throws, and 100000 or more matches no branch
	/// and plays nothing. Each call starts its own coroutine without stopping earlier ones, so
	/// calls close together overlap.
	/// </summary>
	public void Read(int number)
	{
		// A read that empties the and or hundred slot must not leave it empty for the next one.
		andIndex = 30;
		hundredIndex = 28;
		if(number < 20)
		{
				StartCoroutine(PlayClip(new AudioClip[] {numbers[number]}));
		}
		else if(number < 100)
		{
			// Example: 47 gives ones 7 and tens 40, which maps to slot 22. For exactly 40 the ones
			// position plays slot 31 instead.
			ones = (number % 10);
			tens = (number - ones);
				
			if(tens == 20)
			{
				tensIndex = 20;
			}
			else if(tens == 30)
			{
				tensIndex = 21;
			}
			else if(tens == 40)
			{
				tensIndex = 22;
			}
			else if(tens == 50)
			{
				tensIndex = 23;
			}
			else if(tens == 60)
			{
				tensIndex = 24;
			}
			else if(tens == 70)
			{
				tensIndex = 25;
			}
			else if(tens == 80)
			{
				tensIndex = 26;
			}
			else if(tens == 90)
			{
				tensIndex = 27;
			}
				
				StartCoroutine(PlayClip(new AudioClip[] {numbers[tensIndex], numbers[(ones == 0)? 31 : ones]}));
		}
		else if(number < 1000)
		{
			ones = (number % 10);
			tens = (number % 100 - ones);
			hundreds = (number - ones - tens) / 100;
			
			// Here tens is only 0 or 10, so folding it into ones yields one value from 0 to 19.
			// For example, 315 becomes hundreds 3, tensIndex 31 and ones 15.
			if (tens < 20)
			{
				tensIndex = 31;
				ones = tens + ones;
			}
			else if(tens == 20)
			{
				tensIndex = 20;
			}
			else if(tens == 30)
			{
				tensIndex = 21;
			}
			else if(tens == 40)
			{
				tensIndex = 22;
			}
			else if(tens == 50)
			{
				tensIndex = 23;
			}
			else if(tens == 60)
			{
				tensIndex = 24;
			}
			else if(tens == 70)
			{
				tensIndex = 25;
			}
			else if(tens == 80)
			{
				tensIndex = 26;
			}
			else if(tens == 90)
			{
				tensIndex = 27;
			}
			else if(tens == 0)
			{
				tensIndex = 31;
			}
			
			if(tens == 0 && ones == 0)
			{
				andIndex = 31;
			}
			
			if(ones == 0)
			{
				ones = 31;
			}
			
					// 347 plays numbers[3], numbers[28], numbers[30], numbers[22], numbers[7].
					StartCoroutine(PlayClip(new AudioClip[] {numbers[hundreds], numbers[hundredIndex], numbers[andIndex], numbers[tensIndex], numbers[ones]}));
			
		}
		else if(number < 10000)
		{
			ones = (number % 10);
			tens = (number % 100 - ones);
			hundreds = (number%1000 - tens - ones) / 100;
			// 2015 gives thousands 2, hundreds 0, tens 10 and ones 5. After the adjustments below
			// it plays numbers[2], [29], [31], [31], [30], [31], [15].
			thousands = (number - ones - tens - hundreds*100)/1000;
			
			if (tens < 20)
			{
				tensIndex = 31;
				ones = tens + ones;
			}
			else if(tens == 20)
			{
				tensIndex = 20;
			}
			else if(tens == 30)
			{
				tensIndex = 21;
			}
			else if(tens == 40)
			{
				tensIndex = 22;
			}
			else if(tens == 50)
			{
				tensIndex = 23;
			}
			else if(tens == 60)
			{
				tensIndex = 24;
			}
			else if(tens == 70)
			{
				tensIndex = 25;
			}
			else if(tens == 80)
			{
				tensIndex = 26;
			}
			else if(tens == 90)
			{
				tensIndex = 27;
			}
			else if(tens == 0)
			{
				tensIndex = 31;
			}
			
			if(tens == 0 && ones == 0)
			{
				andIndex = 31;
			}
			
			if(ones == 0)
			{
				ones = 31;
			}
			
			
			if(hundreds == 0)
			{	
				hundreds = 31;
				hundredIndex = 31;	
			}
			
					StartCoroutine(PlayClip(new AudioClip[] {numbers[thousands], numbers[29], numbers[hundreds], numbers[hundredIndex], numbers[andIndex], numbers[tensIndex], numbers[ones]}));
			
		}
		else if(number < 100000)
		{
			ones = (number % 10);
			tens = (number % 100 - ones);
			hundreds = (number%1000 - tens - ones) / 100;
			thousands = (number % 10000 - ones - tens - hundreds*100)/1000;
			// Dividing by 1000 rather than 10000 leaves a value from 10 to 90 that fits the tens
			// mapping below. For example, 25000 gives 20.
			tenthousands = (number - ones - tens - hundreds*100 - thousands*1000)/1000;
			
			if (tens < 20)
			{
				tensIndex = 31;
				ones = tens + ones;
			}
			else if(tens == 20)
			{
				tensIndex = 20;
			}
			else if(tens == 30)
			{
				tensIndex = 21;
			}
			else if(tens == 40)
			{
				tensIndex = 22;
			}
			else if(tens == 50)
			{
				tensIndex = 23;
			}
			else if(tens == 60)
			{
				tensIndex = 24;
			}
			else if(tens == 70)
			{
				tensIndex = 25;
			}
			else if(tens == 80)
			{
				tensIndex = 26;
			}
			else if(tens == 90)
			{
				tensIndex = 27;
			}
			else if(tens == 0)
			{
				tensIndex = 31;
			}
			
			if(tens == 0 && ones == 0)
			{
				andIndex = 31;
			}
			
			if(ones == 0)
			{
				ones = 31;
			}
			
			if(thousands == 0)
			{	
				thousands = 31;
			}
			
			//special case for ten thousands:
			//below 20 is connected like "thirteen thousand", not "ten" and "three" separately
			//so only add thousands clip, and do a separate array for tenthousands going forward...
			if (tenthousands < 20)
			{
				// For 13000 this is 13, and thousands is set to slot 31 because the whole 10 to 19
				// part is a single clip.
				tenthousandsIndex = number / 1000;
				thousands = 31;
			}
			else if(tenthousands == 20)
			{
				tenthousandsIndex = 20;
			}
			else if(tenthousands == 30)
			{
				tenthousandsIndex = 21;
			}
			else if(tenthousands == 40)
			{
				tenthousandsIndex = 22;
			}
			else if(tenthousands == 50)
			{
				tenthousandsIndex = 23;
			}
			else if(tenthousands == 60)
			{
				tenthousandsIndex = 24;
			}
			else if(tenthousands == 70)
			{
				tenthousandsIndex = 25;
			}
			else if(tenthousands == 80)
			{
				tenthousandsIndex = 26;
			}
			else if(tenthousands == 90)
			{
				tenthousandsIndex = 27;
			}
			else if(tenthousands == 0)
			{
				tenthousands = 31;
			}
			
			if(hundreds == 0)
			{	
				hundreds = 31;
				hundredIndex = 31;	
			}
			
			StartCoroutine(PlayClip(new AudioClip[] {numbers[tenthousandsIndex], numbers[thousands], numbers[29], numbers[hundreds], numbers[hundredIndex], numbers[andIndex], numbers[tensIndex], numbers[ones]}));
		}
	}
	
	IEnumerator PlayClip(AudioClip[] clip)
	{
		//play each audioclip from inside the array one after another
		foreach(AudioClip c in clip)
		{
			// Needs an AudioSource on this object. PlayOneShot does not cut off a clip that is
			// still sounding.
			audio.PlayOneShot(c);
			
			#region timer
			//wait for the clip to finish before playing the next one
			yield return new WaitForSeconds (c.length);
			#endregion
		}
	}

	void Update ()
	{
	}
}
