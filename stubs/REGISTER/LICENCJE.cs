// Stand-in for the printer's licence check, which is not part of this library and can't be had
// here. It always answers the unauthorised value, so the trial watermark and print gate stay on.
namespace REGISTER
{
    public static class LICENCJE
    {
        public enum STATUS
        {
            AUTORYZOWANA,
            NIEAUTORYZOWANA
        }
        public static STATUS checkCurrentStat()
        {
            return STATUS.NIEAUTORYZOWANA;
        }
    }
}
