namespace Dallanix
{
    /// <summary>
    /// State of a purchase; expired, canceled and pending ones do not make a classic company's
    /// current package.
    /// </summary>
    public enum PackageStatus
    {
        Expired = 1,
        Canceled,
        SubscriptionCanceled,
        EnterprisePayment,
        ResubscribeRequest,
        PaymentSendEmail
    }

    /// <summary>
    /// The applications a plan or a permission string belongs to (Plan.Application.Id). It stands in
    /// Dallanix, since System has an ApplicationId too. Account is the accounting application, which
    /// the Advance plans and permissions serve.
    /// </summary>
    public enum ApplicationId
    {
        Account = 1,
        Advance = 1,
        Payroll = 2,
        AutoKey = 3,
        Connect = 4
    }
}

namespace Dallanix.Data
{
    public enum CompanyUserStatus
    {
        Active = 1
    }

    public enum PeriodType
    {
    }

    public enum PackageLevel
    {
    }

    /// <summary>
    /// Modules a plan or an extension grants (PackageConfiguration.Modules, CompanyExtend.Modules).
    /// </summary>
    public enum DallaNixModules
    {
        ExpensesMonitoring = 1,
        Receipts,
        AccountList,
        Product,
        Customer,
        Techancial,
        Action,
        Draft,
        Report,
        Payroll,
        Member,
        Discount,
        Preferences,
        PDFEmail,
        MasterHrPayroll,
        LeaveManagement,
        AutoDocument,
        Inventory,
        BillPayment,
        Banking,
        Customization,
        AssetsMangement,
        AutoKey,
        ConnectContact,
        ConnectReceipt,
        AdvanceBasicPackage,
        BricksBasicPackage,
        AdvanceBasicForKonnecterPackage,
        BricksBasicForkonnecterPackage,
        BricksFreePackage,
        BricksFreeTrialMigratePackage
    }

    /// <summary>
    /// Advance permissions; a value is the index of its character in a permission string.
    /// </summary>
    public enum ModulePermissionAdvance
    {
        expense_READ,
        expense_CREATE,
        expense_UPDATE,
        expense_DELETE,
        expense_APPROVE,
        expense_CANCEL,
        expense_COPY,
        expense_EXPORT,
        expense_FILTER,
        expense_PRINT,
        expense_PROCEED,
        expense_DUPLICATE,
        expense_SENDEMAIL,
        expense_UPLOAD,
        expense_IMPORT,
        receipt_READ,
        receipt_CREATE,
        receipt_UPDATE,
        receipt_DELETE,
        receipt_PROCEED,
        receipt_CANCEL,
        receipt_COPY,
        receipt_EXPORT,
        receipt_FILTER,
        receipt_PRINT,
        receipt_DUPLICATE,
        receipt_SENDEMAIL,
        receipt_UPLOAD,
        accountList_READ,
        accountList_CREATE,
        accountList_UPDATE,
        accountList_DELETE,
        accountList_EXPORT,
        accountList_FILTER,
        accountList_IMPORT,
        product_READ,
        product_CREATE,
        product_UPDATE,
        product_DELETE,
        product_EXPORT,
        product_FILTER,
        customer_READ,
        customer_CREATE,
        customer_UPDATE,
        customer_DELETE,
        customer_EXPORT,
        customer_FILTER,
        utilityActs_READ,
        utilityActs_APPROVE,
        utilityActs_DELETE,
        utilityActs_DUPLICATE,
        utilityActs_EXPORT,
        utilityActs_SENDEMAIL,
        utilityActs_UPDATE,
        draft_UPDATE,
        draft_DELETE,
        draft_DUPLICATE,
        draft_EXPORT,
        draft_PROCEED,
        draft_FILTER,
        draft_PRINT,
        draft_SENDEMAIL,
        report_VIEW,
        report_CREATE,
        report_UPDATE,
        report_DELETE,
        payroll_READ,
        payroll_CREATE,
        payroll_UPDATE,
        payroll_EXPORT,
        payroll_PRINT,
        member_ViewAndCreate,
        member_ViewAndUpdate,
        member_ViewAndDelete,
        discount_View,
        discount_Create,
        discount_Update,
        adminmanagement_View,
        adminmanagement_Create,
        adminmanagement_Update,
        adminmanagement_Delete,
        PDF_Change_view,
        PDF_Change_update,
        PDF_Change_delete,
        autoDocument_READ,
        autoDocument_CREATE,
        autoDocument_UPDATE,
        inventory_View,
        purchaseBilling_View,
        purchaseBilling_Create,
        purchaseBilling_Update,
        purchaseBilling_Delete,
        purchaseBilling_Upload,
        purchaseBilling_ExportExcel,
        purchaseBilling_ExportPdf,
        bankReconciliation_View,
        bankReconciliation_Create,
        bankReconciliation_Update,
        bankReconciliation_Delete,
        customization_View,
        customization_Create,
        customization_Update,
        customization_Delete,
        fixedAsset_View,
        fixedAsset_Create,
        fixedAsset_Update,
        fixedAsset_Delete,
        fixedAsset_Import,
        POPayFullyPaid,
        ViewTransfer
    }

    /// <summary>
    /// Payroll permissions; a value is the index of its character in a permission string.
    /// </summary>
    public enum ModulePermissionPayroll
    {
        hrm_READ,
        hrm_EDIT,
        hrm_CREATE,
        hrm_UPDATE,
        hrm_DELETE,
        hrm_DOWNLOAD,
        hrm_SEND_MAIL,
        hrm_UPLOAD,
        ebill_READ,
        ebill_CREATE,
        ebill_UPDATE,
        ebill_PREVIEW,
        ebill_UPLOAD,
        ebill_DOWNLOAD,
        master_hr_payroll_READ,
        leaveManagement_READ_ADD,
        ViewPayrollRun
    }

    /// <summary>
    /// AutoKey permissions; a value is the index of its character in a permission string.
    /// </summary>
    public enum ModulePermissionAutoKey
    {
        document_UPLOAD,
        document_DOWNLOAD,
        document_LOG,
        document_DELETE,
        stamp,
        stamp_READ,
        TransferKTBOldToKTBNew
    }

    /// <summary>
    /// Connect permissions; a value is the index of its character in a permission string.
    /// </summary>
    public enum ModulePermissionConnect
    {
        contact_READ,
        contact_CREATE,
        receipt_READ,
        receipt_CREATE
    }
}
