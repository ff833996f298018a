/*
 * Holds the current screen size band, from XS to XL, alongside one separately settable flag for
 * each band.
 */
#nullable enable
namespace Lorlaren.SharedUI.Blazor.Models
{
    public class ActiveMediaSizes
    {
        public enum Size
        {
            XS, SM, MD, LG, XL
        }
        public Size Current { get; set; }
        public bool IsXS { get; set; }
        public bool IsSM { get; set; }
        public bool IsMD { get; set; }
        public bool IsLG { get; set; }
        public bool IsXL { get; set; }
    }
}
