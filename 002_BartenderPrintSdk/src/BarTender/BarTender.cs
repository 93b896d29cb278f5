namespace BarTender {
    /// <summary>
    /// Contains constant values that specify how the Bartender Application, Format, or Database objects should or did save their 
    /// configuration information.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("d58562c1-e51b-11cf-8941-00a024a9083f", "BarTender.BtSaveOptions")]
    public enum BtSaveOptions
    {
                
        /// <summary>
        /// When the Bartender Application, Format, or Database objects objects are 
        /// not configured as stand-alone, the values stored in the Bartender Application, 
        /// Format, or Database objects will be committed to persistent storage. When 
        /// those objects are configured as stand-alone, the user will be queried 
        /// about saving their configuration information when the object is destroyed
        /// </summary>
        btPromptSave = 0,
                
        /// <summary>
        /// When the Bartender Application, Format, or Database objects are 
        /// not configured as stand-alone, the values stored in the Bartender Application, 
        /// Format, or Database objects will be committed to persistent storage when 
        /// those objects are destroyed or they return a value. When those objects are configured 
        /// as stand-alone, no values will be written to persistent storage.
        /// </summary>
        btDoNotSaveChanges = 1,
                
        /// <summary>
        /// When the Bartender Application, Format, or Database objects are 
        /// not configured as stand-alone, the values stored in the Bartender Application, 
        /// Format, or Database objects will be committed to persistent storage when 
        /// those objects are destroyed or they return a value. When those objects are configured 
        /// as stand-alone, their values will be committed to persistent storage.
        /// </summary>
        btSaveChanges = 2,
    }
    
    /// <summary>
    /// Defines the type of a sub string.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("d58562c1-e51b-11cf-8941-00a024a9083f", "BarTender.BtSubStringType")]
    public enum BtSubStringType
    {
                
        /// <summary>
        /// Indicates that this sub string has data and formatting specified in advance.
        /// </summary>
        btSubStringScreenData = 0,
                
        /// <summary>
        /// Indicates that this sub string is a date format sub string.
        /// </summary>
        btSubStringDate = 1,
                
        /// <summary>
        /// Indicates that this sub string is a time format sub string.
        /// </summary>
        btSubStringTime = 2,
                
        /// <summary>
        /// Indicates that this sub string is a script format sub string.
        /// </summary>
        btSubStringVBScript = 3,
                
        /// <summary>
        /// Indicates that this sub string returns data from a database.
        /// </summary>
        btSubStringDatabase = 4,
                
        /// <summary>
        /// Indicates that this sub string returns data from a Disk Wizard.
        /// </summary>
        btSubStringDiskWizard = 5,
                
        /// <summary>
        /// Indicates that this sub string is a cloned template object format sub string.
        /// </summary>
        btSubStringTemplateField = 6,
                
        /// <summary>
        /// Indicates that this sub string is a label object format sub string.
        /// </summary>
        btSubStringLabelObject = 7,
                
        /// <summary>
        /// Indicates that this sub string is a PrintJob object format sub string.
        /// </summary>
        btSubStringPrintJobField = 8,
                
        /// <summary>
        /// Indicates that this sub string is a GlobalDataField object format sub string.
        /// </summary>
        btSubStringGlobalDataField = 9,
    }
    
    /// <summary>
    /// Encapsulates functionality for minimally automating the Bartender Application. This is the root object of the automation model.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("75248841-42D0-11D2-B7D3-00104B639F6F")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IBtApplication
    {
        
    #region IBtApplication Members

        /// <summary>
        /// Gets a reference to the Formats collection. Equivalent to the IBtFormats interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        Formats Formats
        {
            // Every member here is called through COM by its DispId, so these ids must stay as
            // they are in the BarTender type library.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(3)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Gets a value indicating if a Bartender document is currently printing.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        bool IsPrinting
        {
            // Open_BTW checks this first and will not open a format while it is true.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
        }
        
        /// <summary>
        /// Close the Bartender Connection. You cannot use the Bartender Application, Format, or Database objects after closing the Bartender Connection.
        /// To continue using the Bartender Application, you must call Quit to close the Bartender Connection and recopnnect with CreateObject or GetObject.
        /// </summary>
        /// <typeparam name="BtSaveOptions">When the Bartender Application object is not configured as stand-alone, this variant specifies what to do when the Bartender Application object is destroyed. When the Bartender Application object is configured as stand-alone, this variant specifies whether or not the Bartender Application's configuration information should be committed to persistent storage.</typeparam>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(9)]
        void Quit([System.Runtime.InteropServices.InAttribute()] BtSaveOptions SaveChanges = BtSaveOptions.btPromptSave);
        
    #endregion

    }
    
    /// <summary>
    /// Encapsulates functionality for automating a Bartender Print Format.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("A27F12A1-4305-11D2-BE48-004005A04EDF")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IBtFormat
    {
        
    #region IBtFormat Members

        /// <summary>
        /// Gets/sets whether the Format object is printed again automatically.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        bool AutoPrintAgain
        {
            // Print_Btw_Test_Noshow sets this to true on the format and on PrintSetup before
            // printing.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(2)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Gets/sets the default printer used to print Format objects.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        string Printer
        {
            // The name is sent as a BSTR; this library sets it to the Windows default printer
            // before each print.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(16)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(16)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Closes a Format object.
        /// </summary>
        /// <typeparam name="BtSaveOptions">When the Format object is not a stand-alone object, this value indicates what action to take when the Format object is destroyed. When the Format object is configured as a stand-alone object, this value specifies whether or not the Format object's configuration should be committed to persistent storage.</typeparam>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(5)]
        void Close(BtSaveOptions SaveChanges = BtSaveOptions.btPromptSave);
        
        /// <summary>
        /// Print a label.
        /// </summary>
        /// <typeparam name="bool">Indicates whether or not a Bartender Status box should be displayed while the print job is processing.</typeparam>
        /// <typeparam name="bool">Indicates whether or not the default system printer Print Dialog should be displayed.</typeparam>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(17)]
        int PrintOut([System.Runtime.InteropServices.InAttribute()] bool ShowStatusWindow = false, [System.Runtime.InteropServices.InAttribute()] bool ShowPrintDialog = false);

        
        /// <summary>
        /// Sets the value of a SubString object within the Format object.
        /// </summary>
        /// <param name="SubStringName">The name of the sub string that will be set to a value.</param>
        /// <param name="Value">The value to the sub string should be set to.</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(18)]
        void SetNamedSubStringValue([System.Runtime.InteropServices.InAttribute(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string SubStringName, [System.Runtime.InteropServices.InAttribute(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Value);

        /// <summary>
        /// Gets a reference to the NamedSubStrings collection.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        NamedSubStrings NamedSubStrings
        {
            // The collection is read by a 1-based index, from 1 to Count.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(28)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Gets a reference to the Databases collection.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        Databases Databases
        {
            // A Count other than zero marks a database-linked format.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(29)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Gets a reference to the Print Setup object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(38)]
        PrintSetup PrintSetup
        {
            // Print settings that are stored apart from the format itself are reached through this
            // object.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(38)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
    #endregion
    }

    /// <summary>
    /// Encapsulates functionality for managing a collection of Bartender Format objects.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("66E43561-4379-11D2-B7D3-00104B639F6F")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IBtFormats : System.Collections.IEnumerable
    {
        
    #region IBtFormats Members
                
        /// <summary>
        /// Opens a Bartender Format object.
        /// </summary>
        /// <typeparam name="BSTR">The file name of the Format to open.</typeparam>
        /// <typeparam name="bool">CloseOutFirstFormat</typeparam>
        /// <typeparam name="BSTR">UsePrinter</typeparam>
        /// <returns>Returns a format object that was loaded.</returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime), System.Runtime.InteropServices.DispIdAttribute(4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Format Open([System.Runtime.InteropServices.InAttribute(), System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName, [System.Runtime.InteropServices.InAttribute()] bool CloseOutFirstFormat = false, [System.Runtime.InteropServices.InAttribute(), System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string UsePrinter = "");
        #endregion

    }
}
