/*
 * Declares the COM interfaces the object picker code calls: IDsObjectPicker to set up and show the
 * directory object picker dialog, IDataObject to read the selection the dialog returns, and
 * IADsNameTranslate to convert a name from one format to another. IDsObjectPicker.Initialize has
 * to succeed before InvokeDialog is called.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SetACL_Studio.ADObjectPicker
{
    /// <summary>
    /// A dispatch interface, so each member is called by its DispId through IDispatch, and the
    /// DispId values, not the declaration order, select the member.
    /// </summary>
    [Guid("B1B272A3-3625-11D1-A3A4-00C04FB950DC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface IADsNameTranslate
    {
        [DispId(1)]
        int ChaseReferral { set; }

        [DispId(5)]
        string Get(int lnFormatType);

        [DispId(7)]
        object GetEx(int lnFormatType);

        /// <summary>
        /// Init or InitEx binds the translator; Set then supplies a name in one format and Get or
        /// GetEx returns it in another.
        /// </summary>
        [DispId(2)]
        void Init(int lnSetType, string bstrADsPath);

        [DispId(3)]
        void InitEx(int lnSetType, string bstrADsPath, string bstrUserID, string bstrDomain, string bstrPassword);

        [DispId(4)]
        void Set(int lnSetType, string bstrADsPath);

        [DispId(6)]
        void SetEx(int lnFormatType, object pVar);
    }

    /// <summary>
    /// Based on IUnknown, so methods are bound by their position in the vtable and must stay in
    /// this order.
    /// </summary>
    [ComImport]
    [Guid("0000010e-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDataObject
    {
        /// <summary>
        /// PreserveSig hands the HRESULT back as the int instead of throwing; GetDataHere has no
        /// such attribute, so its failures raise exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM pMedium);

        void GetDataHere(ref FORMATETC pFormatEtc, ref STGMEDIUM pMedium);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int QueryGetData(IntPtr pFormatEtc);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetCanonicalFormatEtc(IntPtr pFormatEtcIn, IntPtr pFormatEtcOut);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetData(IntPtr pFormatEtc, IntPtr pMedium, int release);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int EnumFormatEtc(uint direction, IntPtr ppEnumFormatEtc);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DAdvise(IntPtr pFormatEtc, uint advf, IntPtr pAdvSink, ref uint pdwConnection);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DUnadvise(uint connection);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int EnumDAdvise(IntPtr ppEnumAdvise);
    }

    [ComImport]
    [Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDsObjectPicker
    {
        /// <summary>
        /// Both methods keep their HRESULT, so the caller must check the returned value, since a
        /// failure does not throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Initialize(ref DSOP_INIT_INFO pInitInfo);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int InvokeDialog(IntPtr hwndParent, out IDataObject lpDataObject);
    }
}
