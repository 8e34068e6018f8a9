namespace FwUpdate
{
    /// <summary>
    /// The interface that demonstrates the update firmware process of a device.
    /// </summary>
    public interface IBootloader
    {
        int UpdateFirmware(string filePath, string devicePath);

        event UpdatingStatusHandler OnStatusChange;

        event UpdatingPacketsHandler OnSendPacket;
    }

    /// <summary>
    /// OnStatusChange passes one of these. Reordering the members changes their numeric values.
    /// </summary>
    public enum Steps { PARSEDDLD, CONNECTTOUSB, ENTERBOOTLOADER, PROGRAM, EXITBOOTLOADER, DISCONNECTFROMUSB };

    /// <summary>
    /// Direction tag for the data passed to OnSendPacket.
    /// </summary>
    public enum Packets { IN, OUT };

    public delegate void UpdatingStatusHandler(Steps STEP, object[] result);

    public delegate void UpdatingPacketsHandler(Packets packet, byte[]data);    

}
