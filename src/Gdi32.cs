using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Drawing.Text;

namespace BmLauncher
{
	internal class Gdi32
	{
		[DllImport("gdi32.dll")]
		private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont,
			IntPtr pdv, [In] ref uint pcFonts);

		/// <summary>
		/// Loads all TrueType fonts embedded as resources in the calling assembly.
		/// </summary>
		/// <returns></returns>
		public static unsafe PrivateFontCollection LoadFontsFromResource()
		{
			PrivateFontCollection fontCollection = new PrivateFontCollection();
			// GetCallingAssembly returns the assembly of the method that called this one, so fonts
			// are read from the caller rather than necessarily from this assembly.
			Assembly assembly = Assembly.GetCallingAssembly();
			String[] names = assembly.GetManifestResourceNames();

			foreach (String res in names)
			{
				if (res.ToLower().EndsWith(".ttf"))
				{
					Stream stream = assembly.GetManifestResourceStream(res);
					byte[] bytes = new byte[stream.Length];
					// A single Read is assumed to fill the whole buffer.
					stream.Read(bytes, 0, (int)stream.Length);
					stream.Close();

					fixed (byte* pFontData = bytes)
					{
						// The font is registered twice: once with this private collection for
						// drawing through GDI+, and once with the process through GDI.
						fontCollection.AddMemoryFont((IntPtr)pFontData, bytes.Length);

						uint dummy = 0;
						// The count of fonts installed is written to dummy and ignored, as is the
						// returned handle.
						AddFontMemResourceEx((IntPtr)pFontData, (uint)bytes.Length, IntPtr.Zero, ref dummy);
					}
				}
			}

			RefreshMonoFontMap(fontCollection);
			return fontCollection;
		}

		[DllImport("libpangoft2-1.0.so.0")]
		private static extern void pango_fc_font_map_config_changed(IntPtr fontMap);

		/// <summary>
		/// Under Mono, libgdiplus hands a private collection's font set to Pango before any font is
		/// added, and Pango keeps the empty list it read then, so text in these fonts would draw as
		/// boxes. Telling Pango that the set changed makes it read the added fonts.
		/// </summary>
		private static void RefreshMonoFontMap(PrivateFontCollection collection)
		{
			if (Type.GetType("Mono.Runtime") != null)
			{
				// libgdiplus' GpFontCollection starts with its fontset, config and Pango font map.
				IntPtr native = (IntPtr)typeof(FontCollection).GetField("_nativeFontCollection",
					BindingFlags.NonPublic | BindingFlags.Instance).GetValue(collection);
				pango_fc_font_map_config_changed(Marshal.ReadIntPtr(native, 2 * IntPtr.Size));
			}
		}
	}

}
