using System;
using Microsoft.Xna.Framework;
using TeltaNex.Core;
using TeltaNex.Entities;

namespace TeltaNex.Core
{
/// <summary>
/// Periodic value generator. Progress times Frequency gives cycles, and Phase is a fraction of a
/// cycle. For example, Frequency 2 with progress 0.25 is half a cycle.
/// </summary>
public class Wave
{
	public enum WaveformType{ SinWaveformType, SquareWaveformType, TriangleWaveformType, RampWaveformType, SawWaveformType };
	WaveformType iWaveform;
	double iPhase = 0.0;
	double iOffset = 0.0;
	double iFrequency = 1.0;
	double iAmplitude = 1.0;
	static double i2PI = Math.PI * 2.0;



#region Accessors and Setters
	//===========================================================
	// <T>The waveform that this... well... waveform is. </T>
	//
	// @version 1.0
	//===========================================================
		public WaveformType Waveform
		{
			get{ return iWaveform;}
			set{ iWaveform = value;}
		}
	#endregion

	#region Accessors and Setters
	//===========================================================
	// <T>The frequency. </T>
	//
	// @version 1.0
	//===========================================================
		public double Frequency
		{
			get{ return iFrequency;}
			set{ iFrequency = value;}
		}
	#endregion

	#region Accessors and Setters
	//===========================================================
	// <T>The amplidute.</T>
	//===========================================================
		public double Amplitude
		{
			get{ return iAmplitude;}
			set{ iAmplitude = value;}
		}
	#endregion

	#region Accessors and Setters
	//===========================================================
	// <T>The phase</T>
	//
	// @version 1.0
	//===========================================================
		public double Phase
		{
			get{ return iPhase;}
			set{ iPhase = value;}
		}
	#endregion

	#region Accessors and Setters
	//===========================================================
	// <T>The offset.</T>
	//
	// @version 1.0
	//===========================================================
		public double Offset
		{
			get{ return iOffset;}
			set{ iOffset = value;}
		}
	#endregion

	//===========================================================
	// <T>Constructor.</T>
	//
	// @version 1.0
	//===========================================================
	public Wave(){}

	//===========================================================
	// <T>Constructor.</T>
	//
	// @param aType A type of wave to create.
	// @param aFreq A frequency to set.
	// @param aAmp An amplitude.
	// @param aPhase A phase to set.
	// @param aOffset An offset.
	// @version 1.0
	//===========================================================
	public Wave(WaveformType aType,
				double aFreq,
				double aAmp,
				double aPhase,
				double aOffset)
	{
		Waveform	= aType;
		Frequency	= aFreq;
		Amplitude	= aAmp;
		Phase		= aPhase;
		Offset		= aOffset;
	}

	//===========================================================
	// <T>Retrieves the value along the wave's path. </T>
	//
	// @param aProgress A value indicating the progress along the path.
	// @return The value.
	// @version 1.0
	//===========================================================
	public double getValueAt(double aProgress)
	{
		if (Waveform == WaveformType.SinWaveformType)
		{
			// Sine works in radians, so cycles and Phase are both scaled by 2π.
			double waveform = aProgress * i2PI;
			waveform *= Frequency;

			waveform += Phase * i2PI;

			return Math.Sin(waveform) * Amplitude + iOffset;
		}
		else if (Waveform == WaveformType.SquareWaveformType)
		{
			double waveform = aProgress * Frequency;
			waveform += Phase;
			// Flooring keeps the fraction within 0 to 1, also for a negative cycle count.
			int highestMultiple = (int)Math.Floor(waveform);
			waveform -= highestMultiple;

			// The first half of each cycle gives Offset + Amplitude, and the second half gives
			// Offset - Amplitude.
			if (waveform < 0.5)
			{
				return (Amplitude + iOffset);
			}
			else
			{
				return (-Amplitude + iOffset);
			}
		}
		else if (Waveform == WaveformType.TriangleWaveformType)
		{
			double waveform = aProgress * Frequency;
			// Adding 0.75 of a cycle makes the triangle start at 0 and rise, like sine. For
			// example, progress 0 gives fraction 0.75, then (0.25 - 0.25) * 4 = 0. Progress 0.25
			// gives 1.
			waveform += Phase + 0.75;
			int highestMultiple = (int)Math.Floor(waveform);
			waveform -= highestMultiple;

			double val;
			if (waveform < 0.5)
			{
				val = waveform - 0.25;
				val *= -4;
			}
			else
			{
				waveform -= 0.5;
				val = (waveform - 0.25) * 4;
			}

			return Amplitude * val + iOffset;
		}
		else if (Waveform == WaveformType.RampWaveformType)
		{
			double waveform = aProgress * Frequency;
			waveform += Phase;
			int highestMultiple = (int)Math.Floor(waveform);
			waveform -= highestMultiple;

			// Rises from -Amplitude to +Amplitude over a cycle. For example, fraction 0.5 gives
			// Offset.
			return (Amplitude * 2.0 * waveform) - Amplitude + iOffset;
		}
		else if (Waveform == WaveformType.SawWaveformType)	// Saw Reverse
		{
			double waveform = aProgress * Frequency;
			waveform += Phase;
			int highestMultiple = (int)Math.Floor(waveform);
			waveform -= highestMultiple;

			// Mirror of the ramp: falls from +Amplitude toward -Amplitude.
			return (Amplitude * 2.0 * (1.0 - waveform)) - Amplitude + iOffset;
		}

		// Reached only for a waveform value outside the enum.
		return 0.0;
	}
}
}
