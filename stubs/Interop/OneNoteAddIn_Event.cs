// Stand-in for OneNote 2007's interop assembly Microsoft.Office.Interop.OneNote: only the type that the add-in names.
namespace Microsoft.Office.Interop.OneNote
{
    public enum OneNoteAddIn_Event
    {
    }
}
