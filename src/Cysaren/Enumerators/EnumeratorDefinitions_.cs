/*
 * Declares the COM-visible contracts through which a native client drives a tree walk. The client
 * gets an IHierarchicalEnumerator from the IEnumeratorFactory and moves through entries with Next
 * and Reset. It reads each entry through getter methods and descends into a folder through a child
 * enumerator. It can also fill an ISizeData totals object through CalculateObjectSize. Each GUID
 * fixes the interface ID that COM clients bind to.
 */
namespace Cysaren.Enumerators
{
   using System.Diagnostics.CodeAnalysis;
   using System.IO;
   using System.Runtime.InteropServices;
   using System.Collections;

   /// <summary>
   /// IUnknown-only interfaces are bound by vtable slot, so members here and in the other IUnknown
   /// interfaces must keep their declared order; inserting or reordering one shifts every later
   /// slot for existing clients.
   /// </summary>
   [ComVisible(true)]
   [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
   [Guid("28530D11-4FC9-4B71-B4BF-66F0E4BB42A7")]
   public interface IDotNetEnumerator : IEnumerator
   {
      /// <summary>
      /// COM interop does not carry inherited .NET interface members into this vtable, so MoveNext
      /// and Reset are redeclared with new to give them slots here.
      /// </summary>
      new bool MoveNext();

      /// <summary>
      /// Current from IEnumerator is a property, so it is exposed to COM as a method instead, with
      /// the property-style warning suppressed.
      /// </summary>
      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      object GetCurrent();

      new void Reset();
   }

   /// <summary>
   /// A dual interface supports both vtable calls and late-bound IDispatch calls, and the lowercase
   /// member names are kept as the clients call them.
   /// </summary>
   [ComVisible(true)]
   [InterfaceType(ComInterfaceType.InterfaceIsDual)]
   [Guid("EF0F3077-F919-469F-A8EB-1CC71F95F869")]
   [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "defined on delphi-side interface and code in sos.")]
   public interface IEnumeratorFactory
   {
      /// <summary>
      /// The optional pIdentifierIsUrl defaults to false, so callers that omit it have pIdentifier
      /// taken as not being a URL.
      /// </summary>
      IHierarchicalEnumerator createEnumeratorWithCredentials(
         string pUsername, string pPassword, string pIdentifier, ExchangeEnumeratorProgram.HierarchicalEnumeratorFlags pHierarchicalEnumeratorFlags, bool pIdentifierIsUrl = false);
      IHierarchicalEnumerator createEnumerator(string pIdentifier, ExchangeEnumeratorProgram.HierarchicalEnumeratorFlags pHierarchicalEnumeratorFlags, bool pIdentifierIsUrl = false);
   }

   [ComVisible(true)]
   [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
   [Guid("FA77A698-4E30-4BDC-A394-ED3B8A7BD56F")]
   public interface IHierarchicalEnumerator
   {
      /// <summary>
      /// Results are written into the caller-supplied pSizeData rather than returned, with
      /// pClusterSize passed alongside.
      /// </summary>
      void CalculateObjectSize(ISizeData pSizeData, int pClusterSize);

      bool Next();

      void Reset();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      string GetOwner();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      FileAttributes GetAttributes();

      /// <summary>
      /// Gives a separate enumerator for descending one level below the current entry.
      /// </summary>
      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      IHierarchicalEnumerator GetChildHierarchicalEnumerator();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      string GetEnumeratedPath();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      long GetSize();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      long GetPlainSize();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      string GetObjectName();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      string GetFullPath();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      string GetDisplayName();

      bool IsCompressed();

      bool IsFolder();

      bool IsLink();

      bool IsHidden();

      bool IsReadOnly();

      long LastAccessDate();

      long LastChangeDate();

      long CreationTime();

      /// <summary>
      /// Returns the IDotNetEnumerator form of the walk.
      /// </summary>
      IDotNetEnumerator GetEnumerator();
   }

   /// <summary>
   /// Each counter has a get and set method pair, and the long setters suppress the warning that
   /// Int64 arguments are unusable by VB6 clients.
   /// </summary>
   [ComVisible(true)]
   [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
   [Guid("1259DD05-49EA-42FF-AF80-8866D856A830")]
   public interface ISizeData
   {
      [SuppressMessage("Microsoft.Interoperability", "CA1406:AvoidInt64ArgumentsForVB6Clients")]
      void SetSize(long pValue);

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      long GetSize();

      [SuppressMessage("Microsoft.Interoperability", "CA1406:AvoidInt64ArgumentsForVB6Clients")]
      void SetAllocated(long pValue);

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      long GetAllocated();

      void SetFiles(int pValue);

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      int GetFiles();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      int GetFolders();

      void SetFolders(int pValue);

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      CompressionState GetCompression();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      int GetNumberOfHardLinks();

      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      long GetWasted();

      void SetCompression(CompressionState pValue);

      void SetNumberOfHardLinks(int pValue);

      [SuppressMessage("Microsoft.Interoperability", "CA1406:AvoidInt64ArgumentsForVB6Clients")]
      void SetWasted(long pValue);

      void Reset();

      void ResetToValue(int pResetValue);

      void SetCdromClusters(int pValue);
   }
}
