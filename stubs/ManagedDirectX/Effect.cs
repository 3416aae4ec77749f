// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D.Effect): knows the techniques and parameters that the
// effect's text declares and keeps the values set. No shader is compiled or run: passes draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
	public class Effect : IDisposable
	{
		List<string> techniques = new List<string>();
		Dictionary<string, object> values = new Dictionary<string, object>();
		string technique;
		public bool Disposed;

		Effect(string text)
		{
			// Leave out the comments and what stands inside braces: the declarations at the top level remain.
			text = Regex.Replace(text, @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);
			StringBuilder top = new StringBuilder();
			int depth = 0;
			foreach (char c in text)
			{
				if (c == '{')
					depth++;
				else if (c == '}')
					depth--;
				else if (depth == 0)
					top.Append(c);
			}
			foreach (Match m in Regex.Matches(top.ToString(), @"\btechnique\s+(\w+)"))
				techniques.Add(m.Groups[1].Value);
			// Initialisers are dropped: each parameter starts as null, so reading one that was
			// never set throws, where the real effect gives its declared value.
			foreach (Match m in Regex.Matches(top.ToString(), @"\b\w+\s+(\w+)\s*(\[\s*\d+\s*\])?\s*(:\s*\w+\s*)?(=[^;]*)?;"))
				values[m.Groups[1].Value] = null;
		}

		public static Effect FromStream(Device device, Stream data, object includeFile, string skipConstants, ShaderFlags flags, object pool)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			// Nothing is compiled, so faulty text loads without the exception the real effect
			// throws. device, flags and pool are ignored.
			return new Effect(new StreamReader(data).ReadToEnd());
		}

		public string Technique
		{
			get { return technique; }
			set
			{
				if (!techniques.Contains(value))
					throw new DirectXException("The effect has no technique " + value + ".");
				technique = value;
			}
		}

		void Set(string parameter, object value)
		{
			if (!values.ContainsKey(parameter))
				throw new DirectXException("The effect has no parameter " + parameter + ".");
			values[parameter] = value;
		}

		public void SetValue(string parameter, float[] value)
		{
			Set(parameter, value.Clone());
		}

		public void SetValue(string parameter, Matrix value)
		{
			Set(parameter, value);
		}

		public void SetValue(string parameter, int value)
		{
			Set(parameter, value);
		}

		public float[] GetValueFloatArray(string parameter, int count)
		{
			float[] value = new float[count];
			Array.Copy((float[])values[parameter], value, count);
			return value;
		}

		public void Begin(int flags)
		{
		}

		public void BeginPass(int pass)
		{
		}

		public void EndPass()
		{
		}

		public void End()
		{
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}
}
