namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum StorageLocation
    {
    }
}
