namespace Brametra.DataAccess.PST
{
    /// <summary>
    ///  Specifies the scope of the enumeration.
    ///  https://docs.microsoft.com/en-us/windows/win32/api/winnetwk/ne-winnetwk-net_resource_scope
    /// </summary>
    public enum ResourceScope
    {
        /// <summary>
        /// The enumeration should return the set of resources that are currently connected.
        /// </summary>
        Connected = 1,  //RESOURCE_CONNECTED

        /// <summary>
        /// The enumeration should return all resources on the network.
        /// </summary>
        GlobalNetwork,  //RESOURCE_GLOBALNET

        /// <summary>
        /// The enumeration should return only the persistent connections. 
        /// </summary>
        Remembered,     //RESOURCE_REMEMBERED

        /// <summary>
        /// The enumeration should return only the most recent connections. 
        /// </summary>
        Recent,         //RESOURCE_RECENT

        /// <summary>
        /// The enumeration should return all resources.
        /// </summary>
        Context         //RESOURCE_CONTEXT
    }

    /// <summary>
    /// Specifies the resource type.
    /// https://docs.microsoft.com/en-us/windows/win32/api/winnetwk/ns-winnetwk-netresourcew
    /// </summary>
    public enum ResourceType
    {
        /// <summary>
        /// All resources.
        /// </summary>
        Any = 0,        //RESOURCETYPE_ANY

        /// <summary>
        /// Disk resources.
        /// </summary>
        Disk = 1,       //RESOURCETYPE_DISK

        /// <summary>
        /// Print resources.
        /// </summary>
        Print = 2,      //RESOURCETYPE_PRINT

        /// <summary>
        /// Reserved.
        /// </summary>
        Reserved = 8
    }

    /// <summary>
    /// Specifies the resource display type.
    /// https://docs.microsoft.com/en-us/windows/win32/api/winnetwk/ns-winnetwk-netresourcew
    /// </summary>
    public enum ResourceDisplaytype
    {
        /// <summary>
        /// Generic display type.
        /// </summary>
        Generic = 0x0,      //RESOURCEDISPLAYTYPE_GENERIC

        /// <summary>
        /// Domain.
        /// </summary>
        Domain = 0x01,      //RESOURCEDISPLAYTYPE_DOMAIN

        /// <summary>
        /// A server. 
        /// </summary>
        Server = 0x02,      //RESOURCEDISPLAYTYPE_SERVER

        /// <summary>
        /// A share point.
        /// </summary>
        Share = 0x03,       //RESOURCEDISPLAYTYPE_SHARE

        /// <summary>
        /// A file.
        /// </summary>
        File = 0x04,        //RESOURCEDISPLAYTYPE_FILE

        /// <summary>
        /// A group.
        /// </summary>
        Group = 0x05,       //RESOURCEDISPLAYTYPE_GROUP

        /// <summary>
        /// A network.
        /// </summary>
        Network = 0x06,     //RESOURCEDISPLAYTYPE_NETWORK

        /// <summary>
        /// A root.
        /// </summary>
        Root = 0x07,        //RESOURCEDISPLAYTYPE_ROOT

        /// <summary>
        /// A share administrator.
        /// </summary>
        Shareadmin = 0x08,  //RESOURCEDISPLAYTYPE_SHAREADMIN

        /// <summary>
        /// A directory.
        /// </summary>
        Directory = 0x09,   //RESOURCEDISPLAYTYPE_DIRECTORY

        /// <summary>
        /// A tree.
        /// </summary>
        Tree = 0x0A,        //RESOURCEDISPLAYTYPE_TREE

        /// <summary>
        /// A Novell Directory Service container.
        /// </summary>
        Ndscontainer = 0x0B //RESOURCEDISPLAYTYPE_NDSCONTAINER
    }
}
