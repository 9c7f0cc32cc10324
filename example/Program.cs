using System;
using System.Drawing;
using System.Drawing.Imaging;
using PDF_Printer.STEMPLE;

// What the printer does with a stamp: load or render it, pass the trial gate, watermark it, save it.
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("usage: Example.exe <stamp.STM or image file> <out.png>");
            return 2;
        }
        Image stamp = STEMPEL.StempelFromFile(args[0]);
        if (stamp == null)
        {
            Console.WriteLine("Cannot load " + args[0]);
            return 1;
        }
        if (!TrialWatermark.ShouldPrint())
        {
            Console.WriteLine("The trial version refused this print; try again.");
            return 1;
        }
        Bitmap bitmap = new Bitmap(stamp);
        TrialWatermark.DrawWatermark(bitmap, 3);
        bitmap.Save(args[1], ImageFormat.Png);
        Console.WriteLine("Saved " + args[1]);
        return 0;
    }
}
