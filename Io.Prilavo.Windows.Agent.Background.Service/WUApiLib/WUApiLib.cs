/*
 * Declares the COM interop types that let managed code query the Windows Update Agent, and holds
 * no logic or state of its own. A caller writes new UpdateSession(), which activates
 * UpdateSessionClass through its CoClass link. CreateUpdateSearcher then yields an
 * IUpdateSearcher, and its Search returns an ISearchResult. Its Updates collection is enumerated
 * into IUpdate objects, each exposing an IUpdateIdentity and an ICategoryCollection of ICategory
 * items. The order is fixed: a session comes first, then a searcher, then a search, because each
 * object is reachable only from the one before it.
 */
namespace WUApiLib
{
    /// <summary>
    /// This is a managed mirror of the Windows Update Agent enumeration. The numbers start at 1 and
    /// must match the values the system service returns.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(4160)]
    [System.Runtime.InteropServices.Guid("b596cc9f-56e5-419e-a622-e01bb457431e")]
    public enum DownloadPriority
    {
        /// <summary>
        /// The values are explicit, so casting the native integer lands on the matching member. A
        /// value outside 1 to 4 still casts without an error and simply matches no named member.
        /// </summary>
        dpLow = 1,
        dpNormal = 2,
        dpHigh = 3,
        dpExtraHigh = 4,
    }

    /// <summary>
    /// UpdateType mirrors a native enumeration in the same way as DownloadPriority, with values
    /// that must equal the ones the service returns.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(4160)]
    [System.Runtime.InteropServices.Guid("b596cc9f-56e5-419e-a622-e01bb457431e")]
    public enum UpdateType
    {
        /// <summary>
        /// Because the values start at 1, default(UpdateType), which is 0, matches neither member.
        /// A zero-initialized field can therefore be told apart from a real update type.
        /// </summary>
        utSoftware = 1,
        utDriver = 2,
    }

    /// <summary>
    /// This is a COM import declaration. The GUID identifies the native interface, and the DispId
    /// values must match the type library for dispatch to resolve. DefaultMember makes Name the
    /// default member.
    /// </summary>
    [System.Reflection.DefaultMember("Name")]
    [System.Runtime.InteropServices.TypeLibType(4112)]
    [System.Runtime.InteropServices.Guid("81DDC1B8-9D35-47A6-B471-5B80F519223B")]
    [System.Runtime.InteropServices.ComImport]
    public interface ICategory
    {
        /// <summary>
        /// DispId 0 pairs with the DefaultMember attribute on the interface, so Name is also what a
        /// late-bound caller gets when it reads the object itself.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        string Name
        {
            // The getter repeats the property's DispId, and the two must agree. MarshalAs BStr has
            // the runtime convert the native BSTR into a managed string. InternalCall with
            // MethodCodeType.Runtime means the runtime supplies the body, so there is no managed
            // implementation to edit.
            [System.Runtime.InteropServices.DispId(0)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }

    /// <summary>
    /// Enumerating this collection yields items typed as object. A foreach with an ICategory loop
    /// variable performs the cast for each item.
    /// </summary>
    [System.Reflection.DefaultMember("Item")]
    [System.Runtime.InteropServices.TypeLibType(4112)]
    [System.Runtime.InteropServices.Guid("3A56BFB8-576C-43F7-9335-FE4838FD7E37")]
    [System.Runtime.InteropServices.ComImport]
    public interface ICategoryCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// The new keyword hides IEnumerable.GetEnumerator, so foreach calls this COM member
        /// instead. The custom marshaler wraps the native enumerator in a managed IEnumerator. Its
        /// assembly-qualified name has to resolve at run time, or the call fails when the marshaler
        /// is loaded.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        new System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// A search result exposes only Updates here. Any other members are simply not declared, so no
    /// call can reach them.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(4160)]
    [System.Runtime.InteropServices.Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C")]
    [System.Runtime.InteropServices.ComImport]
    public interface ISearchResult
    {
        /// <summary>
        /// Every read of this property is a separate call across COM. Keeping the collection in a
        /// local avoids repeated round trips when it is walked more than once.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743811)]
        UpdateCollection Updates
        {
            // MarshalAs Interface hands back the native object wrapped in a runtime-callable
            // wrapper typed as UpdateCollection. That wrapper holds a COM reference until it is
            // released or collected.
            [System.Runtime.InteropServices.DispId(1610743811)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }

    /// <summary>
    /// Only the members this agent uses are declared. ComImport members are bound by DispId, so
    /// each DispId must still equal the native one even when other members are skipped.
    /// </summary>
    [System.Reflection.DefaultMember("Title")]
    [System.Runtime.InteropServices.TypeLibType(4112)]
    [System.Runtime.InteropServices.Guid("6A92B07A-D821-4682-B423-5C805022CC4D")]
    [System.Runtime.InteropServices.ComImport]
    public interface IUpdate
    {
        /// <summary>
        /// DispId 0 makes Title the default member, just as Name is for ICategory. Reading it
        /// converts a BSTR into a managed string.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        string Title
        {
            [System.Runtime.InteropServices.DispId(0)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// The declaration puts no bound on how many categories come back, so callers should not
        /// assume exactly one item and should handle an empty collection.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743812)]
        ICategoryCollection Categories
        {
            [System.Runtime.InteropServices.DispId(1610743812)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Description is read like Title, through a BSTR converted to a managed string. Each read
        /// is its own call into the service.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743816)]
        string Description
        {
            [System.Runtime.InteropServices.DispId(1610743816)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// The identity carries the stable UpdateID, which is better suited as a key than Title.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743820)]
        IUpdateIdentity Identity
        {
            [System.Runtime.InteropServices.DispId(1610743820)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Booleans here carry no MarshalAs, so the runtime's default COM conversion for bool
        /// applies, which is VARIANT_BOOL in COM interop.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743824)]
        bool IsDownloaded
        {
            // This getter takes no arguments and returns the flag as the service currently reports
            // it.
            [System.Runtime.InteropServices.DispId(1610743824)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// IsHidden is the only writable property declared. Setting it goes through COM into the
        /// system update service.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743825)]
        bool IsHidden
        {
            // Reading IsHidden returns the flag as the service holds it, so a value set earlier
            // can be checked here.
            [System.Runtime.InteropServices.DispId(1610743825)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            // The In attribute passes the value one way into the service. If the service fails the
            // assignment, the failing HRESULT surfaces as a COMException at the assignment itself.
            [param: System.Runtime.InteropServices.In]
            [System.Runtime.InteropServices.DispId(1610743825)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// This property has only a getter, so install state can be read but not changed through
        /// this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743826)]
        bool IsInstalled
        {
            [System.Runtime.InteropServices.DispId(1610743826)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// IsMandatory is read-only in the same way, with only a getter declared.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743827)]
        bool IsMandatory
        {
            [System.Runtime.InteropServices.DispId(1610743827)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// IsUninstallable also has no setter, and reading it is again a separate COM call.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743828)]
        bool IsUninstallable
        {
            [System.Runtime.InteropServices.DispId(1610743828)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// The runtime marshals this native date into a System.DateTime.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743830)]
        System.DateTime LastDeploymentChangeTime
        {
            // Unlike the string getters, this one has no MarshalAs attribute, so the runtime's
            // default conversion for a date value applies.
            [System.Runtime.InteropServices.DispId(1610743830)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// This native size value is marshalled into a decimal.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743831)]
        decimal MaxDownloadSize
        {
            // The value arrives as a decimal rather than a floating-point number, so it keeps full
            // precision. It needs an explicit conversion if a long is wanted.
            [System.Runtime.InteropServices.DispId(1610743831)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// SupportUrl comes back as a plain string. Nothing here checks that it is a well-formed
        /// address, so it should be parsed, for example with Uri, before use.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743842)]
        string SupportUrl
        {
            [System.Runtime.InteropServices.DispId(1610743842)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// The native value is cast to UpdateType. A number other than 1 or 2 becomes an unnamed
        /// enum value, which Enum.IsDefined can detect.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743843)]
        UpdateType Type
        {
            [System.Runtime.InteropServices.DispId(1610743843)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// This returns one of the DownloadPriority values declared above, 1 through 4.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743851)]
        DownloadPriority DownloadPriority
        {
            // Only a getter is declared, so the priority can be read but not changed through this
            // interface.
            [System.Runtime.InteropServices.DispId(1610743851)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }

    /// <summary>
    /// This identity wraps the native update identifier. Only UpdateID is declared, and it arrives
    /// as a BSTR string.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(4160)]
    [System.Runtime.InteropServices.Guid("46297823-9940-4C09-AED9-CD3EA6D05968")]
    [System.Runtime.InteropServices.ComImport]
    public interface IUpdateIdentity
    {
        /// <summary>
        /// Reaching UpdateID takes two COM calls, first update.Identity and then this property,
        /// each wrapped by the runtime.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743811)]
        string UpdateID
        {
            // The BSTR is converted into a managed string, and the DispId must equal the one in
            // the native type library.
            [System.Runtime.InteropServices.DispId(1610743811)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }

    /// <summary>
    /// The searcher takes a criteria string in the Windows Update query syntax, which is evaluated
    /// by the system service. The call blocks until the search returns.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(4160)]
    [System.Runtime.InteropServices.Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA")]
    [System.Runtime.InteropServices.ComImport]
    public interface IUpdateSearcher
    {
        /// <summary>
        /// The In BStr attributes send the criteria as a native BSTR. If the service rejects the
        /// criteria, the failing result surfaces as a COMException instead of an empty result.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743820)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        ISearchResult Search([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string criteria);
    }

    /// <summary>
    /// The updates a search found. Only the enumerator that foreach uses is declared.
    /// </summary>
    [System.Reflection.DefaultMember("Item")]
    [System.Runtime.InteropServices.TypeLibType(4160)]
    [System.Runtime.InteropServices.Guid("07F7438C-7709-4CA5-B518-91279288134E")]
    [System.Runtime.InteropServices.ComImport]
    public interface UpdateCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// This mirrors ICategoryCollection. Hiding GetEnumerator with the custom marshaler is what
        /// lets foreach walk the updates a search returned.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        new System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Only the searcher factory is declared, so a session is useful here only as the source of
    /// IUpdateSearcher objects.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(4288)]
    [System.Runtime.InteropServices.Guid("816858A4-260D-4260-933A-2585F1ABC76B")]
    [System.Runtime.InteropServices.ComImport]
    public interface IUpdateSession
    {
        /// <summary>
        /// This is the only path to IUpdateSearcher declared here, so a session must be created
        /// first. The searcher comes back wrapped as a runtime-callable wrapper.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743812)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        IUpdateSearcher CreateUpdateSearcher();
    }

    /// <summary>
    /// new UpdateSession() creates the Windows Update Agent's session object (ProgID
    /// Microsoft.Update.Session) through COM.
    /// </summary>
    [System.Runtime.InteropServices.Guid("816858A4-260D-4260-933A-2585F1ABC76B")]
    [System.Runtime.InteropServices.CoClass(typeof(UpdateSessionClass))]
    [System.Runtime.InteropServices.ComImport]
    public interface UpdateSession : IUpdateSession
    {
    }

    /// <summary>
    /// An empty body is expected. The Guid is the COM class identifier the runtime activates.
    /// ClassInterfaceType.None means no class interface is generated, so callers reach the object
    /// through UpdateSession.
    /// </summary>
    [System.Runtime.InteropServices.Guid("4CB43D7F-7EEE-4906-8698-60DA1C38F2FE")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibType(2)]
    [System.Runtime.InteropServices.ComImport]
    public class UpdateSessionClass
    {
    }
}
