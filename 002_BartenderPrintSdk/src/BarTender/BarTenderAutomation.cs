namespace BarTender {
    /// <summary>
    /// The Bartender Application object. Creating it with new starts the application that
    /// stubs/BarTender stands in for.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("75248841-42D0-11D2-B7D3-00104B639F6F")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(BarTender.StandIn.BtApplication))]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Application : IBtApplication
    {
    }

    /// <summary>
    /// A Bartender Print Format, as returned by Formats.Open.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("A27F12A1-4305-11D2-BE48-004005A04EDF")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Format : IBtFormat
    {
    }

    /// <summary>
    /// The collection of the Format objects the application has open.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("66E43561-4379-11D2-B7D3-00104B639F6F")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Formats : IBtFormats
    {
    }

    /// <summary>
    /// Encapsulates the collection of the named sub strings of a Format object.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("144C2C5F-1C1E-4839-A864-C7E13FC1D8DF")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface NamedSubStrings
    {

    #region NamedSubStrings Members

        /// <summary>
        /// Gets the number of named sub strings in the collection.
        /// </summary>
        int Count
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Gets a sub string by its 1-based index or by its name.
        /// </summary>
        /// <param name="Index">The 1-based index, or the name, of the sub string.</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(0)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        SubString Item([System.Runtime.InteropServices.InAttribute()] ref object Index);

    #endregion

    }

    /// <summary>
    /// Encapsulates one named sub string of a Format object.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("9807E337-8830-4807-804E-3A1C59799C48")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface SubString
    {

    #region SubString Members

        /// <summary>
        /// Gets the name of the sub string.
        /// </summary>
        string Name
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Gets the value of the sub string.
        /// </summary>
        string Value
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Gets the type of the sub string.
        /// </summary>
        BtSubStringType Type
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

    #endregion

    }

    /// <summary>
    /// Encapsulates the collection of the databases a Format object is connected to.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("C03071CD-3971-4984-91AC-62C95DC05F24")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Databases
    {

    #region Databases Members

        /// <summary>
        /// Gets the number of databases connected to the format.
        /// </summary>
        int Count
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Gets the XML text that configures the database connection, naming its data file.
        /// </summary>
        string Configuration
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

    #endregion

    }

    /// <summary>
    /// Encapsulates the print settings of a Format object.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("75E97135-8BEC-4D23-B515-E881AD57EE1E")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface PrintSetup
    {

    #region PrintSetup Members

        /// <summary>
        /// Gets/sets whether the format is printed again automatically.
        /// </summary>
        bool AutoPrintAgain
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }

    #endregion

    }
}
