using System.Collections.Generic;
using System.ComponentModel;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Offers "None" followed by the sound files as the choices of a sound property.
	/// </summary>
	public class SoundCollectionConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			List<string> sounds = new List<string>();
			sounds.Add("None");

			// SoundFiles is null when there are no sound files.
			string[] files = AcmeUtils.SoundFiles;
			if(files != null)
				sounds.AddRange(files);

			return new StandardValuesCollection(sounds);
		}
	}
}
