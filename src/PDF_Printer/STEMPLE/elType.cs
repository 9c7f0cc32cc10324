/*
 * Element kinds of a stamp: a background (TLO) or a text (TEKST).
 */
namespace PDF_Printer.STEMPLE
{
    public enum elType
    {
        TLO,
        TEKST
    }
}
