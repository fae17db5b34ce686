/*
 * Paper size numbering with gaps and sentinels, UserDefined -1, MaxSize -2 and HWAuto 100; A4 is 3
 * here but 0 in PaperSize.
 */
namespace DocumentCapture.Scanner
{
    public enum MivolixScanPaperSize 
    {
        UserDefined = -1,
        Auto = 0,
        A3 = 1,
        B4 = 2,
        A4 = 3,
        B5 = 4,
        A5 = 5,
        A6 = 6,
        A8 = 8,
        Ledger = 11,
        Legal = 12,
        Letter = 13,
        Japanese_Post_Card = 31,
        Card = 33,
        Plastic_Card = 34,
        MaxSize = -2,
        HWAuto = 100
    }
}
