/*
 * Declares two enumerations of channel kinds; the section type adds Analog, Fft and Digital to
 * Math and Reference.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal enum MiscellaneousChannelType
    {
        Math,
        Reference
    }

    internal enum MsoChannelSectionType
    {
        Analog,
        Math,
        Fft,
        Digital,
        Reference
    }
}
