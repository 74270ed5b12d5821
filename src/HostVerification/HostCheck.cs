using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace HostVerification
{
	internal class HostCheck
	{
		[Obfuscation]
		public static void Vee(bool throwOnError)
		{
			string fileName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
			// The comparison ignores case because the name is lowered first; only the file name
			// counts, not its folder.
			if (!fileName.ToLower().Equals("ninjatrader.exe"))
			{
				Fail(throwOnError);
			}
			Type typeFromHandle = typeof(AssemblyProductAttribute);
			AssemblyProductAttribute[] assemblyProductAttribute = (AssemblyProductAttribute[])GetEntryAttributes(typeFromHandle, throwOnError);
			// Only the first attribute instance is checked.
			if (!assemblyProductAttribute[0].Product.ToLower().Contains("ninjatrader"))
			{
				Fail(throwOnError);
			}
			typeFromHandle = typeof(AssemblyCompanyAttribute);
			AssemblyCompanyAttribute[] assemblyCompanyAttribute = (AssemblyCompanyAttribute[])GetEntryAttributes(typeFromHandle, throwOnError);
			if (!assemblyCompanyAttribute[0].Company.ToLower().Contains("ninjatrader"))
			{
				Fail(throwOnError);
			}
			typeFromHandle = typeof(AssemblyCopyrightAttribute);
			AssemblyCopyrightAttribute[] assemblyCopyrightAttribute = (AssemblyCopyrightAttribute[])GetEntryAttributes(typeFromHandle, throwOnError);
			if (!assemblyCopyrightAttribute[0].Copyright.ToLower().Contains("ninjatrader"))
			{
				Fail(throwOnError);
			}
		}

		private static object[] GetEntryAttributes(Type attributeType, bool throwOnError)
		{
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			object[] customAttributes = entryAssembly.GetCustomAttributes(attributeType, true);
			if (customAttributes == null || customAttributes.Length == 0)
			{
				Fail(throwOnError);
			}
			return customAttributes;
		}

		private static void Fail(bool throwOnError)
		{
			string str = Assembly.GetExecutingAssembly().GetName().Name;
			string str1 = string.Format("Assembly '{0}' was protected using CliSecure for NinjaTrader, it can only be executed by a NinjaTrader executable.", str);
			// Either way the call ends with an exception; the flag only chooses whether a message
			// box is shown first.
			if (throwOnError)
			{
				throw new Exception(str1);
			}
			MessageBox.Show(str1);
			throw new Exception(str1);
		}
	}
}
