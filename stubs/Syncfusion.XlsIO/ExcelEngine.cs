// Replacement of Syncfusion XlsIO on ClosedXML (see README "Stand-ins"): only the members the code calls, for reading uploaded workbooks.
using System.IO;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    public class ExcelEngine
    {
        public IApplication Excel { get; } = new Application();
    }

    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(Stream stream);
    }

    internal class Application : IApplication, IWorkbooks
    {
        public IWorkbooks Workbooks => this;

        public IWorkbook Open(Stream stream) => new Workbook(new XLWorkbook(stream));
    }
}
