namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// A message between an object and its window (EOD) on a client: "eod_enter" opens the window of the plugin id.
    /// Here it is only handed to the local window controller, never sent through the driver.
    /// </summary>
    public class VMNetEODMessageCmd : VMNetCommandBodyAbstract
    {
        public string EventName;
        public uint PluginID;
        /// <summary>Whether the message's data is binary rather than TextData.</summary>
        public bool Binary;
        public string TextData;
    }
}
