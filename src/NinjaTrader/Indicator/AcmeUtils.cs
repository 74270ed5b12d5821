/*
 * Static helpers for indicators: counting the decimal places in a tick size, replacing characters
 * not allowed in file names with spaces, playing and listing .wav files from a sound folder under
 * the user data directory, and building hyphen-joined CSV file names.
 */
using System;
using System.IO;
using System.Media;
using NinjaTrader.Cbi;
using NinjaTrader.Data;

namespace NinjaTrader.Indicator
{
	public sealed class AcmeUtils
	{
		public const string FIELD_DELIMITER = ",";
		public const string SEGMENT_DELIMITER = "-";

		private AcmeUtils()
		{
		}

		public static int DecimalsForTickSize(double tickSize)
		{
			// turn the number into a string and count the characters
			// after the decimal point to get the number of decimal places
			string digits = tickSize.ToString("0.########", System.Globalization.CultureInfo.InvariantCulture);
			// Example: 0.25 formats as "0.25", with the point at index 1 and length 4, giving 2; 1
			// formats as "1" with no point, giving 0. The format keeps at most eight decimals.
			return (digits.IndexOf('.') < 0 ? 0 : digits.Length - digits.IndexOf('.') - 1);
		}

		public static string GetCleanFileName(string fn)
		{
			if(fn == null || fn.Length == 0) return (fn);

			foreach (char c in Path.GetInvalidFileNameChars())
			{
				fn = fn.Replace(c, ' ');
			}

			return (fn);
		}

		public static bool CanSoundOff(string file)
		{
			// Only an empty name or a case-insensitive "none" means no sound.
			return(!string.IsNullOrEmpty(file)
				&& file.ToLower() != "none");
		}

		public static bool SoundOff(string file)
		{
			// Any exception is swallowed and reported as false.
			try
			{
				string fullPath = SoundPath + file;
				if(!string.IsNullOrEmpty(file)
				&& File.Exists(fullPath))
				{
					using(SoundPlayer player = new SoundPlayer(fullPath))
					{
						player.Play();
					}

					return true;
				}
			}
			catch(Exception)
			{
			}

			return false;
		}

		public static string SoundPath
		{
			get { return Core.UserDataDir + @"acme\sound\"; }
		}

		public static string[] SoundFiles
		{
			get
			{
				// Returns null, not an empty array, when the folder is missing or holds no .wav
				// files.
				if(!Directory.Exists(AcmeUtils.SoundPath))
					return null;

				string[] files = Directory.GetFiles(AcmeUtils.SoundPath, "*.wav");
				if(files == null || files.Length < 1)
					return null;

				string[] sounds = new string[files.Length];
				for(int i = 0; i < files.Length; i++)
				{
					sounds[i] = Path.GetFileName(files[i]);
				}

				return sounds;
			}
		}

		public static string FileNameFor(string instrument, string templateName, Period period)
		{
			return FileNameFor(instrument, templateName, period, null);
		}

		public static string FileNameFor(string instrument, string templateName, Period period, string suffix)
		{
			// replace invalid characters whether we're getting the fill
			// or path and filename
			string s = templateName;
			string f = instrument;
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				s = s.Replace(c, ' ');
				f = f.Replace(c, ' ');
			}

			// Segments join as instrument-period-template, plus -suffix when a suffix is given,
			// then .csv. The period goes in by its string form, and the suffix is not cleaned of
			// invalid characters.
			return(
				f + SEGMENT_DELIMITER
				+ period + SEGMENT_DELIMITER
				+ s + (!string.IsNullOrEmpty(suffix) ? SEGMENT_DELIMITER + suffix : string.Empty)
				+ ".csv");
		}
	}
}
