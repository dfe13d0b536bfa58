// Stand-in for the ObroVik.MSO base classes that the wizard's add-in items derive from (property page, additional,
// Excel, sheet and document modules, and the Outlook and Excel events classes): declared empty, with only what the
// generated code needs to compile.
namespace ObroVik.MSO
{
    public class ADXOlPropertyPage { }
    public class ADXAddinAdditionalModule { }
    public class ADXExcelAddinModule { }
    public class ADXExcelSheetModule { }
    public class ADXWordDocumentModule { }

    public class ADXOutlookItemsEvents
    {
        public ADXOutlookItemsEvents(ADXAddinModule module) { }
    }

    public class ADXOutlookFoldersEvents
    {
        public ADXOutlookFoldersEvents(ADXAddinModule module) { }
    }

    public class ADXOutlookItemEvents
    {
        public ADXOutlookItemEvents(ADXAddinModule module) { }
    }

    public class ADXExcelSheetEvents
    {
        public ADXExcelSheetEvents(ADXAddinModule module) { }
    }
}
