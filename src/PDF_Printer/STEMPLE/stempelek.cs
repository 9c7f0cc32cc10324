/*
 * Stores a stamp as an ordered list of elements, saves and loads that list as XML, and renders it
 * to an image. STEMPEL owns the list of stempelek and keeps each element's ID equal to its list
 * index, which insertOrUpdate and setTlo depend on; index 0 may hold a TLO element that defines
 * the background. StempelFromFile sends .STM files to stempelGenerator, which calls LOAD, then
 * generateTLO to build the background, then render to draw every TEKST element onto a copy of it.
 * Other files are loaded directly and converted to 32-bit ARGB images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using ADMIN;

namespace PDF_Printer.STEMPLE
{
    public class stempelek
    {
        /// <summary>
        /// Index of this element in STEMPEL.elementy; -1 marks one not yet placed, so
        /// insertOrUpdate appends it.
        /// </summary>
        public int ID = -1;
        public elType typ = elType.TEKST;
        /// <summary>
        /// For TEKST this is the drawn string; for TLO it is the background image path, which
        /// ToString shortens to a file name and generateTLO loads.
        /// </summary>
        public string text;
        /// <summary>
        /// On a TLO element centerX is read by generateTLO as the switch for a plain colour
        /// background instead of an image.
        /// </summary>
        public bool centerX = false, centerY = false;
        public bool addOutline = false;
        public int stroke = 2;
        /// <summary>
        /// Top-left drawing position for TEKST; for TLO these are the width and height of a
        /// generated background bitmap.
        /// </summary>
        public int x, y ;
        /// <summary>
        /// Colours are kept as ARGB ints so they go through the XML list as plain numbers; the
        /// get/set methods convert them to and from Color. An outline value of 0 is fully
        /// transparent black.
        /// </summary>
        public int _foreColor = Color.Black.ToArgb();
        public int _outlineColor = 0;
        
        /// <summary>
        /// Either "family:size:style", where style is a FontStyle int, or any string FontConverter
        /// can parse.
        /// </summary>
        public string _font = "Arial:12:0";
        
        public Color getForeColor()
        {
            return Color.FromArgb(_foreColor);
        }
        public void setForeColor(Color c)
        {
            _foreColor = c.ToArgb();
        }
        public Color getOutlineColor()
        {
            return Color.FromArgb(_outlineColor);
        }
        public void setOutlineColor(Color c)
        {
            _outlineColor = c.ToArgb();
        }
        /// <summary>
        /// For "Arial:12:1" the split gives three parts, so the result is Arial 12 pt with
        /// FontStyle 1 (Bold). A string without exactly three parts or with a non-numeric style,
        /// such as the output of setFont, goes to FontConverter instead. An empty value gives Arial
        /// 12.
        /// </summary>
        public Font getFont()
        {
            if (!string.IsNullOrEmpty(_font))
            {
                string[] sa = _font.Split(new char[] { ':' });
                int fs = -1;
                if (sa.Length == 3 && int.TryParse(sa[2], out fs ))
                {
                    return new Font(sa[0], float.Parse(sa[1]), (FontStyle)fs);
                }
                else
                {
                    FontConverter fc = new FontConverter();

                    return fc.ConvertFromString(_font) as Font;
                }
            }
            else
                return new Font("Arial", 12);
        }
        /// <summary>
        /// Stores the FontConverter string form, not the colon form, so getFont reads it back
        /// through the converter branch.
        /// </summary>
        public void setFont(Font value)
        {
            FontConverter fc = new FontConverter();

            _font = fc.ConvertToString(value);
        }
        public stempelek()
        {
            ID = -1;
            typ = elType.TEKST;
            // utworzymy obiekt
        }
        public stempelek(elType TYP)
        {
            typ = TYP;
        }
        public stempelek(int ID,elType TYP)
        {
            typ = TYP;
            this.ID = ID;
        }
        public stempelek(int ID, elType TYP, string text)
        {
            typ = TYP;
            this.ID = ID;
            this.text = text;
        }

        public override string ToString()
        {
            if (text != null)
            {
                if (typ == elType.TEKST)
                    return text;
                else
                    return "[TŁO] " + Path.GetFileName(text);
            }
            else
                return "";
        }

        /// <summary>
        /// The copy starts with ID -1, so handing it to insertOrUpdate appends it as a new element
        /// instead of overwriting the source.
        /// </summary>
        public stempelek Clone()
        {
            stempelek s = new stempelek(-1, elType.TEKST, text);
            s.addOutline = this.addOutline ;
            s.centerX = this.centerX ;
            s.centerY = this.centerY ;
            s.stroke = this.stroke ;
            s.x = this.x ;
            s.y = this.y ;
            s._font = this._font ;
            s._foreColor = this._foreColor ;
            s._outlineColor = this._outlineColor ;
            s.text = this.text ;

            return s;
        }
    }

    public class STEMPEL
    {
        public List<stempelek> elementy;

        /// <summary>
        /// Every public STEMPEL method calls this first, so an instance built by the parameterless
        /// constructor or the XML loader never works on a null list.
        /// </summary>
        public void initList()
        {
            if (elementy == null)
                elementy = new List<stempelek>();
        }
        public void add(stempelek s)
        {
            initList();
            elementy.Add(s);
            isDirty = true;
        }
        /// <summary>
        /// An ID outside 0..Count-1 appends; otherwise the fields are copied into the existing
        /// object at that index, so references to it stay valid. With 3 elements and ID 5, the
        /// element is appended at index 3 and renumbered to ID 3.
        /// </summary>
        public void insertOrUpdate(stempelek s)
        {
            initList();
            if (s.ID < 0 || s.ID >= elementy.Count)
                add(s);
            else
            {
                int i = s.ID;
                elementy[i].ID = s.ID;
                elementy[i].typ = s.typ;
                elementy[i].text = s.text;
                elementy[i].x = s.x;
                elementy[i].y = s.y;
                elementy[i].centerX = s.centerX;
                elementy[i].centerY = s.centerY;
                elementy[i].addOutline = s.addOutline;
                elementy[i].stroke = s.stroke;
                elementy[i]._foreColor = s._foreColor;
                elementy[i]._outlineColor = s._outlineColor;
                elementy[i]._font = s._font;
            }

            // Renumbering restores the ID-equals-index rule after an append.
            enumerateList();
        }
        /// <summary>
        /// Forces the background into slot 0. If slot 0 already holds a TLO it is overwritten in
        /// place; otherwise the new element is inserted in front, shifting every other element down
        /// by one.
        /// </summary>
        public void setTlo(stempelek tlo)
        {
            initList();
            tlo.ID = 0;

            if (elementy.Count < 1)
                add(tlo);
            else
            {
                if (elementy[0].typ != elType.TLO)
                    elementy.Insert(0, tlo);
                else 
                {
                    insertOrUpdate(tlo);
                }
            }
                

            isDirty = true;
            enumerateList();
        }
        /// <summary>
        /// Keeps each ID equal to its list index, the rule insertOrUpdate uses to find the element
        /// to update.
        /// </summary>
        public void enumerateList()
        {
            initList();
            for (int i = 0; i < elementy.Count; i++)
                elementy[i].ID = i;
        }
        public bool isDirty = false;
        /// <summary>
        /// Returns false and logs on any exception, leaving isDirty unchanged.
        /// </summary>
        public bool SAVE(string FileName)
        {
            try
            {
                initList();
                if (elementy.Count > 0)
                {
                    // Texts are converted with StringFromNonPrintingChars only for serialization
                    // and then passed through StringToNonPrintingChars, the same call LOAD
                    // applies, so the in-memory list matches what a reload produces.
                    for (int i = 0; i < elementy.Count; i++)
                        elementy[i].text = ADMIN.PROCKI.StringFromNonPrintingChars(elementy[i].text );
                }
                string xml = PROCKI.ObjectToXML(typeof(List<stempelek>), elementy);
                if (elementy != null && elementy.Count > 0)
                {
                    for (int i = 0; i < elementy.Count; i++)
                        elementy[i].text = ADMIN.PROCKI.StringToNonPrintingChars(elementy[i].text);
                }


                File.WriteAllText(FileName, xml);
                isDirty = false;
                return true;
            }
            catch (Exception ex)
            {
                Log.AddException(ex);
            }
            return false;
        }
        /// <summary>
        /// Returns false when the file is missing or reading fails; isDirty is cleared in every
        /// case.
        /// </summary>
        public bool LOAD(string FileName)
        {
            try
            {
                initList();
                if (File.Exists(FileName))
                {
                    string xml = File.ReadAllText(FileName);
                    elementy = (List<stempelek>)PROCKI.XmlToObject(typeof(List<stempelek>), xml);
                    // enumerateList calls initList, so a null result from XmlToObject becomes an
                    // empty list and the following loop is skipped.
                    enumerateList();
                    if (elementy != null && elementy.Count > 0)
                    {
                        for(int i = 0;i<elementy.Count;i++)
                            elementy[i].text = ADMIN.PROCKI.StringToNonPrintingChars(elementy[i].text);
                    }
                    isDirty = false;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.AddException(ex);
            }
            isDirty = false;
            return false;
        }

        /// <summary>
        /// The extension is compared after uppercasing, so ".stm" and ".STM" both take the
        /// generator path. Returns null and logs on any failure, including a null file name.
        /// </summary>
        public static Image StempelFromFile(string fileName)
        {
            try
            {
                if (Path.GetExtension(fileName.ToUpper()).Equals(".STM"))
                {
                    return new stempelGenerator().generuj(fileName);
                }
                else
                {
                    return ADMIN.PROCKI.ImageTo32Bit(ADMIN.PROCKI.ImageFromFile(fileName), System.Drawing.Imaging.PixelFormat.Format32bppArgb, true);
                }
            }
            catch (Exception ex)
            {
                ADMIN.Log.AddException(ex);
            }
            return null;
        }
    }

    /// <summary>
    /// Calls must run in the order generuj uses: stempel loaded, then generateTLO fills background,
    /// then render, because render copies background and reads stempel.elementy.
    /// </summary>
    class stempelGenerator
    {
        Image b;
        Image background ;
        STEMPEL stempel;
        public Image render(bool HQ = true)
        {
            // Drawing goes onto a fresh copy, so background is left unchanged.
            b = new Bitmap( background);
            Graphics g = Graphics.FromImage(b);
            
            if(HQ)
            {
                
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit ;
            }

            foreach (stempelek s in stempel.elementy)
            {
                // TLO elements are skipped here because generateTLO has already turned them into
                // the background.
                if (s.typ == elType.TEKST)
                {
                    if (string.IsNullOrEmpty(s._font ))
                        s._font = "Arial:12:0";
                    Font f = s.getFont();
                    Color fc = s.getForeColor();
                    SolidBrush br = new SolidBrush(fc);
                    Color oc = s.getOutlineColor();
                    int x = s.x;
                    int y = s.y;

                    if (s.centerX || s.centerY)
                    {
                        SizeF size = g.MeasureString(s.text, f);
                        // Centres from the measured text size: on a 300 px wide image with text
                        // 120 px wide, x = (300 - 120) / 2 = 90.
                        if (s.centerX)
                            x = (int)((b.Width - size.Width) / 2);
                        if (s.centerY)
                            y = (int)((b.Height - size.Height) / 2);
                    }

                    if (!s.addOutline)
                    { 
                        g.DrawString(s.text, f , br, x, y);
                    }
                    else
                    {
                        System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
                        // GraphicsPath.AddString takes the em size in pixels, so points are scaled
                        // by DpiY / 72; 12 pt at 96 dpi gives 16 px.
                        gp.AddString(s.text, f.FontFamily, (int)f.Style, g.DpiY * f.Size / 72, new Point(x, y), new StringFormat());
                        Pen penObrys = new Pen(oc, s.stroke);
                        penObrys.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        // The outline is stroked before the fill, so the fill covers the inner
                        // half of the pen and only the outer half shows.
                        g.DrawPath(penObrys, gp);
                        g.FillPath(br, gp);
                        penObrys.Dispose();
                        gp.Dispose();
                    }
                    br.Dispose();
                    f.Dispose();
                }
            }



            g.Dispose();

            return b ;
        }

        public void generateTLO()
        {
            try
            {
                // Only a TLO in slot 0 counts as a background; any other first element falls
                // through to the default.
                if (stempel != null && stempel.elementy != null && stempel.elementy.Count > 0 && stempel.elementy[0].typ == elType.TLO)
                {
                    stempelek s = stempel.elementy[0];
                    if (s.centerX)
                    {
                        // A zero or negative size makes the Bitmap constructor throw, which sends
                        // control to the catch block and its 300 by 300 fallback.
                        background = new Bitmap(s.x, s.y);
                        Graphics g = Graphics.FromImage(background);
                        SolidBrush br = new SolidBrush(s.getForeColor());
                        g.FillRectangle(br, 0, 0, background.Width, background.Height);
                        br.Dispose();
                        g.Dispose();
                    }
                    else
                    {
                        string f = s.text;
                        // A path that does not exist is retried as a file of the same name in the
                        // STEMPLE folder under PROCKI.exePathB.
                        if(!File.Exists(f))
                            f = PROCKI.exePathB + "STEMPLE" + Path.DirectorySeparatorChar + Path.GetFileName( s.text );
                        if(File.Exists(f))
                        {
                            background = ADMIN.PROCKI.ImageTo32Bit(ADMIN.PROCKI.ImageFromFile(f), System.Drawing.Imaging.PixelFormat.Format32bppArgb,false);
                        }
                        else 
                        {
                            // When no image is found, a placeholder is built; its size is clamped
                            // to at least 16 by 16, and the clamp is written back into the element
                            // itself.
                            if (s.x < 16)
                                s.x = 16;
                            if (s.y < 16)
                                s.y = 16;
                            background = new Bitmap(s.x, s.y);
                            
                            Graphics g = Graphics.FromImage(background);
                            SolidBrush br = new SolidBrush(Color.FromArgb(200,255,255,255));
                            g.FillRectangle(br, 0, 0, background.Width, background.Height);
                            br.Dispose();
                            g.Dispose();
                        }
                        
                    }
                }
                else
                {
                    // A stamp with no background element gets a 300 by 300 semi-transparent white one.
                    background = new Bitmap(300, 300);
                    Graphics g = Graphics.FromImage(background);
                    SolidBrush br = new SolidBrush(Color.FromArgb(200, 255, 255, 255));
                    g.FillRectangle(br, 0, 0, background.Width, background.Height);
                    br.Dispose();
                    g.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.AddException(ex);
                // Any failure still leaves a 300 by 300 semi-transparent background so render has
                // something to copy.
                background = new Bitmap(300, 300);
                Graphics g = Graphics.FromImage(background);
                g.FillRectangle(new SolidBrush(Color.FromArgb(200, 255, 255, 255)), 0, 0, background.Width, background.Height);
                g.Dispose();
            }
        }


        /// <summary>
        /// Returns null when LOAD fails, without building a background or rendering.
        /// </summary>
        public Image generuj(string fileName)
        {
            stempel = new STEMPEL();
            if (stempel.LOAD(fileName))
            {
                generateTLO();
                return render();
            }
            return null ;
        }
    }
}
