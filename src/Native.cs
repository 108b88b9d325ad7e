using System.Linq;
using System.Runtime.InteropServices;

namespace BmLauncher
{
    /// <summary>
    /// Managed mirror of the Win32 DEVMODE structure. Fields must keep this exact order and width,
    /// since LayoutKind.Sequential maps them byte-for-byte onto the native layout. CharSet.Ansi
    /// makes the two 32-char strings one byte per char, so it must be passed to the ANSI ("A") API
    /// variants.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVMODE1
    {
        /// <summary>
        /// ByValTStr with SizeConst 32 is an inline fixed buffer. Longer names are truncated when
        /// marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;

        public short dmSpecVersion;

        public short dmDriverVersion;

        /// <summary>
        /// Specifies the size of the structure itself, excluding driver-dependent data, in bytes;
        /// you should set this to sizeof(DEVMODE), without including dmDriverExtra.
        /// </summary>
        public short dmSize;

        /// <summary>
        /// Specifies the number of bytes of private driver-data following this structure; you can set to zero.
        /// </summary>
        public short dmDriverExtra;

        /// <summary>
        /// One or more flags to specify which members following dmDriverExtra contain data to set during initialization.
        /// </summary>
        public int dmFields;

        /// <summary>
        /// Specifies the orientation of the output, DMORIENT_PORTRAIT or DMORIENT_LANDSCAPE.
        /// </summary>
        public short dmOrientation;

        /// <summary>
        /// Specifies the size of the paper, DMPAPER_LETTER, DMPAPER_A3, DMPAPER_10X14, etc.
        /// This argument is ignored unless dmFields specifies DM_PAPERSIZE (see PaperSize).
        ///</summary>
        public short dmPaperSize;

        /// <summary>
        /// If dmPaperSize is DMPAPER_USER or DMPAPER_CUSTOMSIZE, this member specifies the length of
        /// the paper in tenths of a millimeter. This member is ignored if dmPaperSize is not DMPAPER_USER or DMPAPER_CUSTOMSIZE.
        ///</summary>
        public short dmPaperLength;

        /// <summary>
        /// If dmPaperSize is DMPAPER_USER or DMPAPER_CUSTOMSIZE, this member specifies the width of
        /// the paper in tenths of a millimeter. This member is ignored if dmPaperSize is not DMPAPER_USER or DMPAPER_CUSTOMSIZE.
        ///</summary>
        public short dmPaperWidth;

        /// <summary>
        /// Specifies the factor by which the printed output is to be scaled. The apparent page size is scaled from
        /// the physical page size by a factor of, dmScale / 100. The integral page is then scaled down again
        /// by a factor of 100. For example, to scale by the factors 1 / 3 10 / 300 333 / 999 3 / 8
        /// specify 33, 3, 3 and 38 respectively.
        /// </summary>
        public short dmScale;

        /// <summary>
        /// The number of copies printed if the printing device supports multiple-page copies.
        /// </summary>
        public short dmCopies;

        /// <summary>
        /// The default input bin is from which the paper is fed, DMBIN_UPPER, DMBIN_LOWER, DMBIN_MIDDLE
        /// </summary>
        public short dmDefaultSource;

        /// <summary>
        /// Specifies the printer resolution, DMRES_HIGH etc.
        /// </summary>
        public short dmPrintQuality;

        /// <summary>
        /// Switches between color and monochrome
        /// </summary>
        public short dmColor;

        /// <summary>
        /// Selects duplex or double-sided printing for printers capable of duplex printing,  DMDUP_SIMPLEX, DMDUP_VERTICAL
        /// </summary>
        public short dmDuplex;

        /// <summary>
        /// Printer driver's vertical resolution of printing device (in dots per inch)
        /// </summary>
        public short dmYResolution;

        /// <summary>
        /// Selects TrueType font handling DMTT_BITMAP, DMTT_DOWNLOAD, DMTT_SUBDEV
        /// </summary>
        public short dmTTOption;

        /// <summary>
        /// Selects collated copies when printing multiple copies DMCOLLATE_TRUE
        /// </summary>
        public short dmCollate;

        /// <summary>
        /// Specifies the name of the form to use; for example, letter or legal
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;

        /// <summary>
        /// Printer driver's pixels per inch
        /// </summary>
        public short dmLogPixels;

        /// <summary>
        /// Specifies the color resolution, in bits per pixel, of the display device (for example: 4 bits for 16 colors, 8 bits for 256 colors, or 16 bits for 65,536 colors displays). 
        /// </summary>
        public short dmBitsPerPel;

        /// <summary>
        /// Specifies the width, in pixels, of the visible device surface.
        /// </summary>
        public int dmPelsWidth;

        /// <summary>
        /// Specifies the height, in pixels, of the visible device surface.
        /// </summary>
        public int dmPelsHeight;

        /// <summary>
        /// Specifies the device's display mode (DM_GRAYSCALE and DM_INTERLACED)
        /// </summary>
        public int dmDisplayFlags;

        /// <summary>
        /// Specifies the frequency, in hertz (cycles per second), of the display device in a particular mode. 
        /// </summary>
        public int dmDisplayFrequency;

        /// <summary>
        /// Specifies the ICM method; used for printer devices using a palette, render with DIBs, ICM support (DMICMMETHOD_SYSTEM, 
        /// DMICMMETHOD_DEVICE, DMICMMETHOD_DRIVER or DMICMMETHOD_NONE) 
        /// </summary>
        public int dmICMMethod;

        /// <summary>
        /// Specifies the color matching intent; for printer devices with PhotoGamut rendering (DMICM_SATURATE, DMICM_COLORIMETRIC, or DMICM_CONTRAST).
        /// </summary>
        public int dmICMIntent;

        /// <summary>
        /// Specifies the media type (DMMEDIA_GLOSSY or DMMEDIA_TRANSPARENCY).
        /// </summary>
        public int dmMediaType;

        /// <summary>
        /// Specifies dithering for printer devices, DMDITHER_FINE etc
        /// </summary>
        public int dmDitherType;
        /// <summary>
        /// These trailing fields complete the native size. Dropping them shrinks Marshal.SizeOf and
        /// hence the value callers should place in dmSize.
        /// </summary>
        public int dmReserved1;
        public int dmReserved2;
        /// <summary>
        /// Panning fields are the last members of the native structure.
        /// </summary>
        public int dmPanningWidth;
        public int dmPanningHeight;
    };

    /// <summary>
    /// Antialiasing choices in display order. Each value doubles as a list index, so inserting or
    /// reordering members shifts every stored index.
    /// </summary>
    public enum MSAASettingIndex
    {
        MSAA_Index_Disabled,
        MSAA_Index_2x,
        MSAA_Index_4x,
        MSAA_Index_8x,
        MSAA_Index_8xQ,
        MSAA_Index_16x,
        MSAA_Index_16xQ,
        /// <summary>
        /// Count of real levels, 7 here, usable as an array length or loop bound.
        /// </summary>
        Num_MSAA,
        /// <summary>
        /// Aliases Num_MSAA, so "unknown" is one past the last valid index and fails any bounds
        /// check against Num_MSAA.
        /// </summary>
        MSAA_Index_Unknown = Num_MSAA,
    } ;
}
