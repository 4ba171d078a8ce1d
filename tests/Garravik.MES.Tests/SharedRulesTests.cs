/*
 * Checks helpers that ExcelTransact and ExcelImport both provide: building carton numbers, taking
 * a header value after a colon, and recognising whole numbers. No database is involved, so
 * ExcelImport gets a null proxy and ExcelTransact uses its parameterless constructor.
 */
using Garravik.MES.Forms;
using Xunit;

namespace Garravik.MES.Tests
{
    public class SharedRulesTests
    {
        [Fact]
        public void CartonNumberIsPartPaddedToEighteenLotAndThreeDigitSequence()
        {
            ExcelTransact excelTransact = new ExcelTransact();
            // Part AB12 is padded with zeros to 18 characters, followed by the lot and the
            // sequence as three digits, so 7 becomes 007.
            Assert.Equal("AB1200000000000000240115007", excelTransact.GetCartonNo("AB12", "240115", 7));
            // A part longer than 18 characters loses its tail (ST), and sequence 1000 keeps only
            // its last three digits, 000.
            Assert.Equal("ABCDEFGHIJKLMNOPQR240115000", excelTransact.GetCartonNo("ABCDEFGHIJKLMNOPQRST", "240115", 1000));
            // ExcelImport pads the part to 14 characters instead of 18.
            Assert.Equal("AB120000000000240115012", new ExcelImport(null).GetCartonNo("AB12", "240115", 12));
        }

        [Fact]
        public void HeaderValueIsTakenAfterTheFirstColon()
        {
            ExcelTransact excelTransact = new ExcelTransact();
            Assert.Equal("V001", excelTransact.SeparateByColon("供应商代码：V001"));
            // Only the first colon splits, half- or full-width, so a time that holds a colon stays
            // whole; text with no colon gives "".
            Assert.Equal("4:00", excelTransact.SeparateByColon("时间:4:00"));
            Assert.Equal("", excelTransact.SeparateByColon("V001"));
            // ExcelImport also splits at the first full-width colon and keeps the rest, here 4：00,
            // shown as "4:00".
            Assert.Equal("4:00", new ExcelImport(null).SeparateByColon("时间：4：00"));
        }

        [Theory]
        [InlineData("250", true)]
        [InlineData("-5", true)]
        [InlineData("100.5", false)]
        [InlineData("", false)]
        public void OnlyWholeNumbersAreNumeric(string text, bool isNumeric)
        {
            Assert.Equal(isNumeric, new ExcelTransact().IsNumeric(text));
            Assert.Equal(isNumeric, new ExcelImport(null).IsNumeric(text));
        }
    }
}
