/*
 * Holds one chart point: a category label, two plain values, and high, low, open and close values.
 */
namespace EmailValidatorApp.Models
{
    public class ChartDataModel
    {
        public string Category { get; set; }
        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Open { get; set; }
        public double Close { get; set; }
    }
}
