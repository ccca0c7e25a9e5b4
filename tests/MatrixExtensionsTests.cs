using Keysight.Uxm.Platform.Services.Instruments;
using Xunit;

namespace Instruments.Tests
{
    public class MatrixExtensionsTests
    {
        [Fact]
        public void JaggedAndRectangularFormsConvertBothWaysKeepingShape()
        {
            var jagged = new[] { new[] { 1.0, 2.0, 3.0 }, new[] { 4.0, 5.0, 6.0 } };
            double[,] rect = jagged.Convert();
            Assert.Equal(2, rect.GetLength(0));
            Assert.Equal(3, rect.GetLength(1));
            Assert.Equal(6.0, rect[1, 2]);
            Assert.Equal(jagged, rect.Convert());
        }
    }
}
