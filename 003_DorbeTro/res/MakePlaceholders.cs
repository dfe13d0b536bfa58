// Writes the expert's blank placeholder art: the splash/about bitmap, the four wizard icons and the
// two forms' .resources. Run: mcs -r:System.Drawing MakePlaceholders.cs && mono MakePlaceholders.exe <res dir>
using System.Drawing;
using System.IO;
using System.Resources;

class MakePlaceholders
{
	static Bitmap Blank(int width, int height)
	{
		Bitmap bitmap = new Bitmap(width, height);
		using (Graphics g = Graphics.FromImage(bitmap))
			g.Clear(Color.White);
		return bitmap;
	}

	/// <summary>A 16x16, 32-bit icon, fully white.</summary>
	static byte[] BlankIcon()
	{
		MemoryStream s = new MemoryStream();
		BinaryWriter w = new BinaryWriter(s);
		int pixels = 16 * 16 * 4, mask = 16 * 4;
		w.Write((short)0); w.Write((short)1); w.Write((short)1);
		w.Write((byte)16); w.Write((byte)16); w.Write((byte)0); w.Write((byte)0);
		w.Write((short)1); w.Write((short)32); w.Write(40 + pixels + mask); w.Write(22);
		w.Write(40); w.Write(16); w.Write(32); w.Write((short)1); w.Write((short)32);
		w.Write(0); w.Write(pixels + mask); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
		for (int i = 0; i < 16 * 16; i++) w.Write(unchecked((int)0xFFFFFFFF));
		w.Write(new byte[mask]);
		return s.ToArray();
	}

	static void Main(string[] args)
	{
		string dir = args[0];
		Blank(24, 24).Save(Path.Combine(dir, "ADXCOMAdd-in256.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
		byte[] icon = BlankIcon();
		foreach (string name in new string[] { "ADXCOMAddin.ico", "ADXModule.ico", "ADXRTDServer.ico", "ADXSmartTag.ico" })
			File.WriteAllBytes(Path.Combine(dir, name), icon);
		using (ResourceWriter form = new ResourceWriter(Path.Combine(dir, "ValmeTix.TADXModuleWizForm.resources")))
			form.AddResource("PictureBox1.Image", Blank(160, 380));
		using (ResourceWriter wait = new ResourceWriter(Path.Combine(dir, "MireNor.TMireNor.resources")))
			wait.AddResource("$this.Icon", new Icon(new MemoryStream(icon)));
	}
}
