/*
 * Managed mirrors of the Win32 spooler structures for printer drivers, print monitors and
 * printers, plus a two-part file time. Sequential layout makes field order the native order, and
 * CharSet.Auto makes each string a pointer to a Unicode string on current Windows, so fields must
 * not be reordered, added or removed.
 */
using System;
using System.Runtime.InteropServices;

namespace AlmeVio
{
    /// <summary>
    /// Level 2 driver data; its five fields are also the first five of DRIVER_INFO_6, in the same
    /// order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DRIVER_INFO_2
    {

        public UInt32 cVersion;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string pName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pEnvironment;
        /// <summary>
        /// pEnvironment holds a platform name such as Windows x64.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDriverPath;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDataFile;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pConfigFile;


    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DRIVER_INFO_6
    {

        public UInt32 cVersion;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string pName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pEnvironment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDriverPath;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDataFile;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pConfigFile;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pHelpFile;// Help File name on installation disk. 
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDependentFiles;// Array of dependent files ended by two NULLs 
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pMonitorName;// Language Monitor 
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDefaultDataType; // Spooler's default data type for this printer 
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszzPreviousNames;// NULL separated list of previous driver names. 
        public FILETIME ftDriverDate;
        public UInt64 dwlDriverVersion;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszMfgName;         // Manufacturer name 
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszOEMUrl;         // OEM web site 
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszHardwareID;         // Id for enumerating PnP printers 
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszProvider;         // Vendor who made the driver 


    }

    /// <summary>
    /// MONITOR_INFO_2 names a print monitor, its platform and the DLL that implements it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct MONITOR_INFO_2
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pEnvironment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDLLName;
    }
	
	/// <summary>
	/// These strings carry no MarshalAs, but a string field in a struct already marshals per the
	/// struct's CharSet, so they match the LPTStr fields above.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PRINTER_INFO_2
    {
        public string pServerName;         // NULL for local server 
        public string pPrinterName;        // [printer \\server\]printer 
        public string pShareName;          // print share name 
        public string pPortName;           // [server\]port: 
        public string pDriverName;         // must match across Devmode and Driver_Info 
        public string pComment;            
        public string pLocation;           
        /// <summary>
        /// pDevMode and pSecurityDescriptor stay raw pointers because their targets have variable
        /// size; they point into the native buffer the struct was read from and are valid only
        /// while that buffer lives.
        /// </summary>
        public IntPtr pDevMode;             // Pointer to device mode 
        public string pSepFile;            
        public string pPrintProcessor;     
        public string pDatatype;           
        public string pParameters;         
        public IntPtr pSecurityDescriptor;  // Pointer to Security descriptor 
        public uint Attributes;            // Attribute fields 
        public uint Priority;              // Scheduling 
        public uint DefaultPriority;       //Default 
        /// <summary>
        /// StartTime and UntilTime count minutes after midnight UTC, so 480 means 08:00.
        /// </summary>
        public uint StartTime;             // earliest time to print 
        public uint UntilTime;             // latest time to print 
        public uint Status;                // PRINTER_STATUS_xxx 
        public uint cJobs;                 // #jobs queued (spooled) 
        public uint AveragePPM;            // Average pages per min 

    };
	
	/// <summary>
	/// Splits one 64-bit count into low and high words; rebuild it as ((ulong)dwHighDateTime
	/// &lt;&lt; 32) | dwLowDateTime, so high 1 and low 0 give 4294967296.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }
	
	
	
	
	
}
