/*
 * Drives beat-reactive effects from an AudioSource. When the countdown has run out, Update samples
 * channel 0's spectrum and takes the scaled peak of a strided subset of bins. It compares that
 * with a running maximum that decays. A value above 75% of that maximum counts as a beat, which
 * emits particles, fires OnRhythm after the clip's first second and restarts the countdown at
 * maxInterval. The two toggle methods keep onActionOnRhythm and the UI Toggle in step.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

public class RhythmHelper : MonoBehaviour
{
	public AudioSource audioSource;
	[Space(10)]
	public float lastValue;
	public float maxValue;
	float remainingTime;
	bool rhythmSurpassed;
	/// <summary>
	/// Number of bins sampled per check. For example, spectrumQuantity 128 gives 64.
	/// </summary>
	int halfValue;

	[Space(10)]
	[Tooltip("Event on Rhythm Surpassed")]
	public Toggle toggleActionOnRhythm;
	public ParticleSystem particleSystem;

	float[] spectrumLeftData, spectrumRightData;

	[System.Serializable]
	public class RhythmEvent : UnityEvent { }

	[SerializeField]
	private RhythmEvent m_RhythmEvent = new RhythmEvent();

	public RhythmEvent OnRhythm
	{
		get { return m_RhythmEvent; }
		set { m_RhythmEvent = value; }
	}

	public static RhythmHelper instance;

	[Space(10)]
	[Tooltip("FFTWindow to use, it is a type of filter. Rectangular = Very Low filter, BlackmanHarris = Very High filter. Recommended = Blackman")]
	public FFTWindow method = FFTWindow.Blackman;
	/// <summary>
	/// Length of the spectrum buffer. Unity's GetSpectrumData needs a power of two from 64 to 8192.
	/// (halfValue - 1) * musicDataScale must stay below it: 63 * 5 = 315 &lt; 2048.
	/// </summary>
	public int channelValue = 2048;
	public int spectrumQuantity = 128;
	[Tooltip("Rhythm Particles Interval Time (Recommended: 0.05 Seconds).")]
	[Range(0.01f, 1)]
	public float maxInterval = 0.05f;
	[Tooltip("Rhythm Sensibility, highter values is equal to more particles. Recommended: 5")]
	[Range(0, 20)]
	public float sensibility = 5;

	[Range(1, 20)]
	public int musicDataScale = 5;
	[Tooltip("Rhythm Minimum Sensibility. This don't need to change, use Rhythm Sensibility instead. Recommended: 1.5")]
	[Range(0.1f, 2)]
	public float minValue = 1.5f;
	public bool onActionOnRhythm = true;

	List<float> spectrumList = new List<float>();

	void Awake()
	{
		halfValue = spectrumQuantity / 2;
		spectrumLeftData = new float[channelValue];
		spectrumRightData = new float[channelValue];
		instance = this;
	}

	void Update()
	{
		if (remainingTime <= 0)
		{
			if (onActionOnRhythm && audioSource != null && audioSource.clip != null && audioSource.volume > 0)
			{
				audioSource.GetSpectrumData(spectrumLeftData, 0, method);

				spectrumList.Clear();

				// With the defaults this reads bins 0, 5, 10 … 315.
				for (int i = 0; i < halfValue; i++)
				{
					int valuePosition = i * musicDataScale;
					spectrumList.Add(spectrumLeftData[valuePosition]);
				}
				// Example: a peak of 0.4 with sensibility 5 gives 2.0.
				lastValue = Mathf.Max(spectrumList.ToArray()) * sensibility;
			}
			else
			{
				lastValue = 0;
			}

			if (maxValue < lastValue)
			{
				maxValue = lastValue;
			}

			// A new maximum always counts as a beat, since lastValue then equals maxValue.
			// Example: maxValue 2.0 and lastValue 1.6 gives 1.6 > 1.5, so it is a beat.
			if (lastValue > maxValue * 0.75f)
			{
				rhythmSurpassed = true;
			}

			if (rhythmSurpassed && audioSource.time > 1)
			{
				if (particleSystem)
				{
					// Example: graphicQuality 2 emits 2 * 4 + 8 = 16 particles.
					particleSystem.Emit((int)UIManager.graphicQuality * 4 + 8);
				}
				if (OnRhythm != null)
				{
					OnRhythm.Invoke();
				}
			}
		}

		// Runs every frame, not only on sampling frames. After a beat, sampling waits until
		// maxInterval has counted down again.
		if (rhythmSurpassed)
		{
			rhythmSurpassed = false;
			remainingTime = maxInterval;
		}
		else
		{
			// The decay is per frame, so it depends on frame rate. With maxInterval 0.05 it is
			// 0.0025 a frame, clamped at minValue.
			maxValue -= maxInterval * 0.05f;

			if (maxValue < minValue)
			{
				maxValue = minValue;
			}

			remainingTime -= Time.deltaTime;
		}
	}

	public void ToggleOnActionOnRhythm()
	{
		if (toggleActionOnRhythm)
		{
			onActionOnRhythm = toggleActionOnRhythm.isOn;
		}
	}

	/// <summary>
	/// Writes the Toggle's isOn so the UI matches a change made from code.
	/// </summary>
	public void SetOnActionOnBeat(bool isOn)
	{
		onActionOnRhythm = isOn;
		if (toggleActionOnRhythm)
		{
			toggleActionOnRhythm.isOn = isOn;
		}
	}
}
