// Plain stand-in for the Microsoft Excel interop types. Excel is a host program reached through
// COM and can't be had here; these are only the types and members that the Excel export calls, so
// that it compiles as it would against Excel. Nothing here implements them.
namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        Worksheet ActiveSheet { get; }
        int Hwnd { get; }
        bool DisplayAlerts { get; set; }
        bool Visible { get; set; }
        void Quit();
    }

    public interface Workbooks
    {
        Workbook Open(string Filename);
    }

    public interface Workbook
    {
        Sheets Sheets { get; }
        void SaveAs(object Filename);
        void Close(object SaveChanges);
    }

    public interface Sheets
    {
        int Count { get; }
        Worksheet this[object Index] { get; }
    }

    public interface Worksheet
    {
        string Name { get; }
        ListObjects ListObjects { get; }
        Range Cells { get; }
        void Activate();
    }

    public interface ListObjects
    {
        int Count { get; }
        ListObject this[object Index] { get; }
    }

    public interface ListObject
    {
        string Name { get; }
        ListColumns ListColumns { get; }
        Range Range { get; }
    }

    public interface ListColumns
    {
        int Count { get; }
    }

    public interface Range
    {
        string Address { get; }
        object this[object RowIndex, object ColumnIndex] { get; set; }
    }
}
