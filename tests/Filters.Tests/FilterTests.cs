/*
 * Runs the barcode, OCR and blank-page filters over pages drawn in memory and checks the texts
 * they report. Each test builds a filter from its setting object through CreateFilter and passes
 * it to Texts. Texts runs ProcessImage, then reads the "Text" data of every property the filter
 * holds, one property per result. The page builders all start from the same white page and draw a
 * barcode or two lines of text at known pixel positions, so the target areas given in inches can
 * be checked against them. Every Texts call gets a newly created filter, so no result carries over
 * from one page to the next.
 */
using System.Drawing;
using DocumentCapture.Core;
using IImageFilter = Mivolix.Imaging.Filter.IImageFilter;
using Xunit;
using ZXing;

namespace Filters.Tests
{
    /// <summary>
    /// Pages are 4 x 3 inches at 200 dpi; filter areas are given in inches, as the job settings hold them.
    /// </summary>
    public class FilterTests
    {
        private static Bitmap Page()
        {
            // 800 x 600 pixels at 200 dpi gives the 4 x 3 inch page; it is cleared to white
            // because a new Bitmap starts out transparent.
            Bitmap page = new Bitmap(800, 600);
            page.SetResolution(200, 200);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
            }
            return page;
        }

        // A CODE128 barcode "JOB-0042" in the upper left inch band (0.25..2.25 x 0.25..0.75 in).
        private static Bitmap BarcodePage()
        {
            Bitmap page = Page();
            BarcodeWriter writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128 };
            writer.Options.Width = 400;
            writer.Options.Height = 100;
            using (Bitmap code = writer.Write("JOB-0042"))
            using (Graphics g = Graphics.FromImage(page))
            {
                // ZXing renders the code at 400 x 100 px and it is drawn unscaled at (50, 50),
                // which at 200 dpi is the inch band named above.
                g.DrawImage(code, 50, 50, 400, 100);
            }
            return page;
        }

        // "INVOICE" on the first line, "12345" on the second (from 1.5 in down).
        private static Bitmap TextPage()
        {
            Bitmap page = Page();
            using (Graphics g = Graphics.FromImage(page))
            using (Font font = new Font(FontFamily.GenericSansSerif, 28, FontStyle.Bold))
            {
                g.DrawString("INVOICE", font, Brushes.Black, 60, 80);
                // y = 320 px is 1.6 in, inside the OCR target area that starts at 1.4 in, while
                // "INVOICE" at 80 px (0.4 in) lies above that area.
                g.DrawString("12345", font, Brushes.Black, 60, 320);
            }
            return page;
        }

        private static string[] Texts(IImageFilter filter, Bitmap page)
        {
            // ProcessImage has to run first, because PropertyCount and the properties are read
            // from the filter afterwards as the results for this page.
            filter.ProcessImage(page);
            string[] texts = new string[filter.PropertyCount];
            for (int i = 0; i < texts.Length; i++)
            {
                // Each property's "Text" entry is cast to string; a blank-page mark carries an
                // empty string here, as the blank-page test expects.
                texts[i] = (string)filter.GetProperty(i).GetData("Text");
            }
            return texts;
        }

        private static IImageFilter Barcode(BarcodeType types, bool allArea, DcRectangleF area)
        {
            // Only these three BarcodeSettings fields are set; everything else keeps the values of
            // a new BarcodeFilterSetting.
            BarcodeFilterSetting setting = new BarcodeFilterSetting();
            setting.BarcodeSettings.TargetType = types;
            setting.BarcodeSettings.DetectAllArea = allArea;
            setting.BarcodeSettings.TargetArea = area;
            return setting.CreateFilter();
        }

        [Fact]
        public void BarcodeFilterReportsEachBarcodeOfAnEnabledTypeInTheTargetArea()
        {
            // With default settings the CODE128 code is found and reported once; a blank page
            // yields no property at all.
            Assert.Equal(new[] { "JOB-0042" }, Texts(new BarcodeFilterSetting().CreateFilter(), BarcodePage()));
            Assert.Empty(Texts(new BarcodeFilterSetting().CreateFilter(), Page()));
            // With only QR and CODE39 enabled, the CODE128 code is ignored even though the whole
            // page is searched.
            Assert.Empty(Texts(Barcode(BarcodeType.QR | BarcodeType.CODE39, true, DcRectangleF.Empty), BarcodePage()));
            // An area from 1.5 in down misses the barcode, which ends at 0.75 in; the next area,
            // the top inch, covers 0.25..0.75 in and finds it.
            Assert.Empty(Texts(Barcode(BarcodeType.CODE128, false, new DcRectangleF(0, 1.5, 4, 1.5)), BarcodePage()));
            Assert.Equal(new[] { "JOB-0042" }, Texts(Barcode(BarcodeType.CODE128, false, new DcRectangleF(0, 0, 4, 1)), BarcodePage()));
        }

        [Fact]
        public void OcrFilterReadsThePageText()
        {
            OcrFilterSetting setting = new OcrFilterSetting();
            setting.OcrSettings.DetectAllArea = true;
            string[] texts = Texts(setting.CreateFilter(), TextPage());
            // With the whole page read, both lines come back in one text rather than one text per
            // line; a blank page gives none.
            Assert.Single(texts);
            Assert.Contains("INVOICE", texts[0]);
            Assert.Contains("12345", texts[0]);
            Assert.Empty(Texts(setting.CreateFilter(), Page()));
        }

        [Fact]
        public void OcrFilterKeepsToTargetAreaAndCharacterTypes()
        {
            OcrFilterSetting setting = new OcrFilterSetting();
            setting.OcrSettings.DetectAllArea = false;
            // The area 1.4..2.2 in (280..440 px) holds only the "12345" line, so Numeric returns
            // exactly that text.
            setting.OcrSettings.TargetArea = new DcRectangleF(0, 1.4, 4, 0.8);
            setting.OcrSettings.TargetCharacter = OcrTargetCharacter.Numeric;
            Assert.Equal(new[] { "12345" }, Texts(setting.CreateFilter(), TextPage()));
            setting.OcrSettings.TargetCharacter = OcrTargetCharacter.CapitalAlphabet;
            // With CapitalAlphabet, the same area must yield no text containing a digit; this
            // assertion also passes if nothing is read.
            Assert.DoesNotContain(Texts(setting.CreateFilter(), TextPage()), text => text.IndexOfAny("0123456789".ToCharArray()) >= 0);
        }

        [Fact]
        public void BlankPageFilterMarksOnlyBlankPages()
        {
            BlankPageFilterSetting setting = new BlankPageFilterSetting { DetectionLevel = BlankPageDetectionLevel.Middle };
            // Middle marks the blank page with one property whose text is empty, and gives the
            // text page no mark.
            Assert.Equal(new[] { string.Empty }, Texts(setting.CreateFilter(), Page()));
            Assert.Empty(Texts(setting.CreateFilter(), TextPage()));
            setting.DetectionLevel = BlankPageDetectionLevel.Off;
            // Off disables detection, so even the blank page is not marked.
            Assert.Empty(Texts(setting.CreateFilter(), Page()));
        }
    }
}
