/*
 * Checks the stamp designer end to end. Designs are built in memory from stempelek elements, saved
 * as .STM files in a per-run temp folder, and then reloaded or rendered through StempelFromFile so
 * their pixels can be checked. Render does the save-then-render step, and Count tallies the pixels
 * that match a colour test inside a rectangle. Failure checks read only the text added to the
 * shared log under PROCKI.exePathB, so each one records the log length first. The watermark
 * drawing and the print refusal rate are checked by pixel counts and over many calls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ADMIN;
using PDF_Printer.STEMPLE;
using Xunit;

public class StampTests
{
    /// <summary>
    /// A fresh GUID folder is made once per test class load, so files from earlier runs never
    /// collide with these.
    /// </summary>
    static readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "stamp-tests-" + Guid.NewGuid())).FullName;
    static readonly string logFile = PROCKI.exePathB + "log.txt";

    static string LogText()
    {
        // Returns empty when no log exists yet, so a "before" length of zero still works for the
        // Substring comparisons.
        return File.Exists(logFile) ? File.ReadAllText(logFile) : "";
    }

    /// <summary>
    /// The TLO element's x and y act as the canvas size: WhiteDesign(200, 100) renders a 200x100
    /// bitmap.
    /// </summary>
    static STEMPEL WhiteDesign(int w, int h)
    {
        stempelek tlo = new stempelek(elType.TLO) { centerX = true, x = w, y = h };
        tlo.setForeColor(Color.White);
        STEMPEL st = new STEMPEL();
        st.setTlo(tlo);
        return st;
    }

    static Bitmap Render(STEMPEL st)
    {
        string file = Path.Combine(dir, Guid.NewGuid() + ".STM");
        // SAVE reports failure as false, so asserting here surfaces write errors before rendering
        // is attempted.
        Assert.True(st.SAVE(file));
        return (Bitmap)STEMPEL.StempelFromFile(file);
    }

    /// <summary>
    /// The rectangle is half-open and clipped to the bitmap, and the defaults cover the whole
    /// image. For example, (60, 20, 140, 80) scans 80x60 = 4800 pixels.
    /// </summary>
    static int Count(Bitmap b, Func<Color, bool> match, int x0 = 0, int y0 = 0, int x1 = int.MaxValue, int y1 = int.MaxValue)
    {
        int n = 0;
        for (int y = y0; y < Math.Min(y1, b.Height); y++)
            for (int x = x0; x < Math.Min(x1, b.Width); x++)
                if (match(b.GetPixel(x, y)))
                    n++;
        return n;
    }

    static bool Red(Color c) { return c.R > 180 && c.G < 90 && c.B < 90; }
    /// <summary>
    /// The alpha floor keeps transparent pixels, which read as black with A=0, from counting as
    /// dark.
    /// </summary>
    static bool Dark(Color c) { return c.R < 80 && c.G < 80 && c.B < 80 && c.A > 200; }

    [Fact]
    public void DesignInMemory()
    {
        STEMPEL st = new STEMPEL();
        st.insertOrUpdate(new stempelek(5, elType.TEKST, "one"));
        st.insertOrUpdate(new stempelek(-1, elType.TEKST, "two"));
        stempelek edit = st.elementy[1].Clone();
        Assert.Equal(-1, edit.ID);
        // The clone keeps ID -1, which would append. Setting the position-based ID 1 makes
        // insertOrUpdate replace the second element instead.
        edit.ID = 1;
        edit.text = "TWO";
        st.insertOrUpdate(edit);
        Assert.Equal(new[] { "one", "TWO" }, st.elementy.Select(e => e.ToString()));

        // A second setTlo replaces the first background rather than adding one, and the background
        // goes first. Its ToString shows only the file name.
        st.setTlo(new stempelek(elType.TLO) { text = "/a/old.png" });
        st.setTlo(new stempelek(elType.TLO) { text = "/a/new.png" });
        Assert.Equal(new[] { "[TŁO] new.png", "one", "TWO" }, st.elementy.Select(e => e.ToString()));
        Assert.Equal(new[] { 0, 1, 2 }, st.elementy.Select(e => e.ID));
        Assert.True(st.isDirty);

        // The font string is name:size:flag, and a flag of 1 gives bold.
        stempelek s = new stempelek { _font = "Arial:20:1" };
        Assert.Equal(20, s.getFont().Size);
        Assert.True(s.getFont().Bold);
        s.setFont(new Font("Arial", 9, FontStyle.Italic));
        Assert.Equal(9, s.getFont().Size);
        Assert.Equal(FontStyle.Italic, s.getFont().Style);
    }

    [Fact]
    public void SaveEscapesTextAndLoadRestoresDesign()
    {
        STEMPEL st = WhiteDesign(50, 40);
        // CR, LF, tab and caret all get escaped on save as a caret plus two hex digits. The caret
        // itself becomes ^5E, and the in-memory text is left unchanged.
        st.add(new stempelek(9, elType.TEKST, "a\r\n\tb^c"));
        string file = Path.Combine(dir, "design.STM");
        Assert.True(st.SAVE(file));
        Assert.False(st.isDirty);
        Assert.Equal("a\r\n\tb^c", st.elementy[1].text);
        Assert.Contains("<text>a^0D^0A^09b^5Ec</text>", File.ReadAllText(file));

        STEMPEL loaded = new STEMPEL();
        // This stale element proves LOAD replaces the list, since only IDs 0 and 1 remain.
        loaded.add(new stempelek());
        Assert.True(loaded.LOAD(file));
        Assert.False(loaded.isDirty);
        Assert.Equal(new[] { 0, 1 }, loaded.elementy.Select(e => e.ID));
        Assert.Equal(elType.TLO, loaded.elementy[0].typ);
        Assert.Null(loaded.elementy[0].text);
        Assert.Equal("a\r\n\tb^c", loaded.elementy[1].text);
    }

    [Fact]
    public void FailuresAreLoggedAndGiveFalseOrNull()
    {
        Assert.False(new STEMPEL().LOAD(Path.Combine(dir, "missing.STM")));

        int before = LogText().Length;
        // The folder does not exist. Only log text written after "before" is searched.
        Assert.False(WhiteDesign(10, 10).SAVE(Path.Combine(dir, "no-such-dir", "x.STM")));
        Assert.Contains("DirectoryNotFoundException", LogText().Substring(before));

        string broken = Path.Combine(dir, "broken.STM");
        // The XML is truncated, so both LOAD and StempelFromFile must fail, with an
        // InvalidOperationException logged.
        File.WriteAllText(broken, "<ArrayOfStempelek><stempelek>");
        before = LogText().Length;
        Assert.False(new STEMPEL().LOAD(broken));
        Assert.Null(STEMPEL.StempelFromFile(broken));
        Assert.Contains("InvalidOperationException", LogText().Substring(before));

        string notImage = Path.Combine(dir, "not-an-image.png");
        File.WriteAllText(notImage, "no picture here");
        before = LogText().Length;
        // A .png that is not an image yields null and must still write something to the log.
        Assert.Null(STEMPEL.StempelFromFile(notImage));
        Assert.NotEqual(before, LogText().Length);
    }

    [Fact]
    public void RenderDrawsColourBackgroundAndCentredAndOutlinedText()
    {
        STEMPEL st = WhiteDesign(200, 100);
        st.add(new stempelek(-1, elType.TEKST, "HH") { _font = "Arial:30:1", centerX = true, centerY = true });
        stempelek outlined = new stempelek(-1, elType.TEKST, "HH") { _font = "Arial:14:1", addOutline = true, stroke = 4 };
        outlined.setOutlineColor(Color.Red);
        outlined.setForeColor(Color.Blue);
        st.add(outlined);

        Bitmap b = Render(st);
        Assert.Equal(new Size(200, 100), b.Size);
        Assert.Equal(Color.White.ToArgb(), b.GetPixel(199, 99).ToArgb());
        // The centred 30pt text lands in the middle box. The top-left corner has no dark pixels
        // because the outlined element there is blue with a red outline.
        Assert.True(Count(b, Dark, 60, 20, 140, 80) > 100);
        Assert.Equal(0, Count(b, Dark, 0, 0, 60, 20));
        Assert.True(Count(b, Red, 0, 0, 60, 40) > 20);

        STEMPEL textOnly = new STEMPEL();
        textOnly.add(new stempelek(-1, elType.TEKST, "HH") { _font = "Arial:30:1", x = 10, y = 10 });
        b = Render(textOnly);
        // Without a background element, the canvas falls back to 300x300.
        Assert.Equal(new Size(300, 300), b.Size);
        Assert.True(Count(b, Dark, 10, 10, 80, 60) > 100);
    }

    [Fact]
    public void UpdateKeepsOutlineAndVerticalCentring()
    {
        STEMPEL st = WhiteDesign(200, 100);
        st.add(new stempelek(-1, elType.TEKST, "HH") { _font = "Arial:14:1" });
        stempelek edit = st.elementy[1].Clone();
        edit.ID = 1;
        edit.centerY = true;
        edit.addOutline = true;
        edit.stroke = 4;
        edit.setOutlineColor(Color.Red);
        st.insertOrUpdate(edit);

        Bitmap b = Render(st);
        // Red in the 30 to 70 row band and an all-white top 25 rows show that centerY and the
        // outline both survived the update, moving the text off y=0.
        Assert.True(Count(b, Red, 0, 30, 60, 70) > 20);
        Assert.Equal(0, Count(b, c => c.ToArgb() != Color.White.ToArgb(), 0, 0, 200, 25));
    }

    [Fact]
    public void BackgroundImageComesFromItsPathOrTheStempleFolder()
    {
        Bitmap blue = new Bitmap(40, 30);
        using (Graphics g = Graphics.FromImage(blue))
            g.Clear(Color.Blue);
        string name = Guid.NewGuid() + ".png";
        string path = Path.Combine(dir, name);
        blue.Save(path, ImageFormat.Png);

        STEMPEL st = new STEMPEL();
        st.setTlo(new stempelek(elType.TLO) { text = path });
        Bitmap b = Render(st);
        Assert.Equal(new Size(40, 30), b.Size);
        Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(20, 15).ToArgb());

        // The pointed-to file is gone, so rendering gives a 16x16 placeholder whose centre pixel
        // has alpha 200.
        st.elementy[0].text = Path.Combine(dir, "gone", name);
        b = Render(st);
        Assert.Equal(new Size(16, 16), b.Size);
        Assert.Equal(200, b.GetPixel(8, 8).A);

        // A copy with the same name in exePathB's STEMPLE folder is found by file name when the
        // stored path is missing.
        Directory.CreateDirectory(PROCKI.exePathB + "STEMPLE");
        File.Copy(path, PROCKI.exePathB + "STEMPLE" + Path.DirectorySeparatorChar + name);
        b = Render(st);
        Assert.Equal(new Size(40, 30), b.Size);
        Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(20, 15).ToArgb());
    }

    [Fact]
    public void ReadyImageLoadsAs32BitArgb()
    {
        // A 24bpp source must still come back as 32bpp ARGB when StempelFromFile reads an image
        // rather than a design.
        Bitmap rgb = new Bitmap(20, 10, PixelFormat.Format24bppRgb);
        using (Graphics g = Graphics.FromImage(rgb))
            g.Clear(Color.Green);
        string path = Path.Combine(dir, "ready.png");
        rgb.Save(path, ImageFormat.Png);

        Bitmap b = (Bitmap)STEMPEL.StempelFromFile(path);
        Assert.Equal(PixelFormat.Format32bppArgb, b.PixelFormat);
        Assert.Equal(new Size(20, 10), b.Size);
        Assert.Equal(Color.Green.ToArgb(), b.GetPixel(10, 5).ToArgb());
    }

    [Fact]
    public void WatermarkIsDrawnWhileUnauthorised()
    {
        Bitmap outlined = new Bitmap(400, 200);
        using (Graphics g = Graphics.FromImage(outlined))
            g.Clear(Color.White);
        // The bitmap overload with 3 must leave more than 100 clearly red-tinted pixels.
        TrialWatermark.DrawWatermark(outlined, 3);
        Assert.True(Count(outlined, c => c.R > c.G + 40) > 100);

        Bitmap plain = new Bitmap(400, 200);
        using (Graphics g = Graphics.FromImage(plain))
        {
            g.Clear(Color.White);
            // The Graphics overload takes the size explicitly. With 1 it draws more than 500 dark
            // pixels while leaving the top 40 rows untouched.
            TrialWatermark.DrawWatermark(g, 400, 200, 1);
        }
        Assert.True(Count(plain, Dark) > 500);
        Assert.Equal(0, Count(plain, Dark, 0, 0, 400, 40));
    }

    [Fact]
    public void ShouldPrintRefusesAboutOneCallInEight()
    {
        // At one refusal in eight, 800 calls expect about 100 refusals. The 50 to 160 range allows
        // for random spread.
        int refused = 0;
        for (int i = 0; i < 800; i++)
        {
            if (!TrialWatermark.ShouldPrint())
                refused++;
            System.Threading.Thread.Sleep(1);
        }
        Assert.InRange(refused, 50, 160);
    }
}
