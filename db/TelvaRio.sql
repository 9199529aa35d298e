-- TelvaRio database: the same script makes the branch's local database and the central upload
-- server's. Each of the 233 uploaded tables carries its key, BranchId, the columns that the
-- service's SQL names and ServerUpdate1 (0 = not yet on the server); Z_Temp_<table> is its
-- staging twin on both sides, with the same columns in the same order.

CREATE TABLE AgentMaster (
    AgentId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (AgentId, BranchId)
);
CREATE TABLE Z_Temp_AgentMaster (
    AgentId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_Bill (
    MROrderId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MROrderId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_Bill (
    MROrderId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_Bill_Transaction (
    TROrderId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TROrderId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_Bill_Transaction (
    TROrderId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_Bill_TransactionLog (
    TROrderIdLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TROrderIdLog, BranchId)
);
CREATE TABLE Z_Temp_Banquet_Bill_TransactionLog (
    TROrderIdLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_BillLog (
    MROrderIdLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MROrderIdLog, BranchId)
);
CREATE TABLE Z_Temp_Banquet_BillLog (
    MROrderIdLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_Booking (
    BanquetId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BanquetId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_Booking (
    BanquetId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_BookingLog (
    BanquetIdLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BanquetIdLog, BranchId)
);
CREATE TABLE Z_Temp_Banquet_BookingLog (
    BanquetIdLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_Instructions (
    BanquetInsId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BanquetInsId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_Instructions (
    BanquetInsId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_OrderMaster (
    MROrderId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MROrderId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_OrderMaster (
    MROrderId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_OrderMasterLog (
    LogId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (LogId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_OrderMasterLog (
    LogId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_Req (
    BanquetReqId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BanquetReqId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_Req (
    BanquetReqId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_ReqLog (
    LogId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (LogId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_ReqLog (
    LogId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_Sale (
    BanquetId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BanquetId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_Sale (
    BanquetId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_Transaction (
    TROrderId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TROrderId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_Transaction (
    TROrderId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Banquet_TransactionLog (
    LogId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (LogId, BranchId)
);
CREATE TABLE Z_Temp_Banquet_TransactionLog (
    LogId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE BanquetMenuSelection (
    MId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MId, BranchId)
);
CREATE TABLE Z_Temp_BanquetMenuSelection (
    MId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE BanquetSessionSetting (
    sid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (sid, BranchId)
);
CREATE TABLE Z_Temp_BanquetSessionSetting (
    sid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE BanquetVendorRate (
    VRId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (VRId, BranchId)
);
CREATE TABLE Z_Temp_BanquetVendorRate (
    VRId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE BillingDetails (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_BillingDetails (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE BillingService (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_BillingService (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE BillingServiceBill (
    BSBId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BSBId, BranchId)
);
CREATE TABLE Z_Temp_BillingServiceBill (
    BSBId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE BillingServices (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_BillingServices (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE BillingServicesBill (
    BSBId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BSBId, BranchId)
);
CREATE TABLE Z_Temp_BillingServicesBill (
    BSBId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE BranchRegistration (
    BranchId INT NOT NULL,
    PropertyCode NVARCHAR(50) NULL,
    BookingUrl NVARCHAR(500) NULL,
    Status INT NULL,
    BranchCountry INT NULL,
    BranchState INT NULL,
    BranchCity INT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (BranchId)
);
CREATE TABLE Z_Temp_BranchRegistration (
    BranchId INT NULL,
    PropertyCode NVARCHAR(50) NULL,
    BookingUrl NVARCHAR(500) NULL,
    Status INT NULL,
    BranchCountry INT NULL,
    BranchState INT NULL,
    BranchCity INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE CancelBSK (
    CancelId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CancelId, BranchId)
);
CREATE TABLE Z_Temp_CancelBSK (
    CancelId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE CategoryMaster (
    CategoryID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CategoryID, BranchId)
);
CREATE TABLE Z_Temp_CategoryMaster (
    CategoryID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE CheckOut (
    COId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (COId, BranchId)
);
CREATE TABLE Z_Temp_CheckOut (
    COId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE CheckOutLog (
    COIdLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (COIdLog, BranchId)
);
CREATE TABLE Z_Temp_CheckOutLog (
    COIdLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE commonId_Master (
    commonId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (commonId, BranchId)
);
CREATE TABLE Z_Temp_commonId_Master (
    commonId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE CompanyInfo (
    C_Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (C_Id, BranchId)
);
CREATE TABLE Z_Temp_CompanyInfo (
    C_Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE DeliveryOrderMaster (
    DeliveryID INT NOT NULL,
    BranchId INT NOT NULL,
    OutLetID INT NULL,
    Name NVARCHAR(100) NULL,
    EmailID NVARCHAR(100) NULL,
    MobileNo NVARCHAR(20) NULL,
    Dob DATE NULL,
    Doa DATE NULL,
    ServerUpdate INT NOT NULL DEFAULT 0,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (DeliveryID, BranchId)
);
CREATE TABLE Z_Temp_DeliveryOrderMaster (
    DeliveryID INT NULL,
    BranchId INT NULL,
    OutLetID INT NULL,
    Name NVARCHAR(100) NULL,
    EmailID NVARCHAR(100) NULL,
    MobileNo NVARCHAR(20) NULL,
    Dob DATE NULL,
    Doa DATE NULL,
    ServerUpdate INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Department_Varification_Report (
    StockID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (StockID, BranchId)
);
CREATE TABLE Z_Temp_Department_Varification_Report (
    StockID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE DepartmentIndentGenerate (
    IndentID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (IndentID, BranchId)
);
CREATE TABLE Z_Temp_DepartmentIndentGenerate (
    IndentID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE DepartmentIndentGenerateTrans (
    TransId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TransId, BranchId)
);
CREATE TABLE Z_Temp_DepartmentIndentGenerateTrans (
    TransId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE DepartmentMaster (
    DepartmentId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (DepartmentId, BranchId)
);
CREATE TABLE Z_Temp_DepartmentMaster (
    DepartmentId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE DepartmentTaxsetting (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_DepartmentTaxsetting (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Dept_AddLossDamage (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_Dept_AddLossDamage (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE DeptOpeningStock (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_DeptOpeningStock (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE DocumentReportSetting (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_DocumentReportSetting (
    Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Email_MSG (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    DeptId INT NULL,
    SubDeptId INT NULL,
    DpetName NVARCHAR(100) NULL,
    MsgSub NVARCHAR(200) NULL,
    MSGText NVARCHAR(MAX) NULL,
    Other NVARCHAR(500) NULL,
    Days INT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_Email_MSG (
    Id INT NULL,
    BranchId INT NULL,
    DeptId INT NULL,
    SubDeptId INT NULL,
    DpetName NVARCHAR(100) NULL,
    MsgSub NVARCHAR(200) NULL,
    MSGText NVARCHAR(MAX) NULL,
    Other NVARCHAR(500) NULL,
    Days INT NULL,
    ServerUpdate1 INT NULL
);
CREATE SEQUENCE Email_MSG_Log_Id AS INT START WITH 1 INCREMENT BY 1;
CREATE TABLE Email_MSG_Log (
    Id INT NOT NULL DEFAULT (NEXT VALUE FOR Email_MSG_Log_Id),
    BranchId INT NOT NULL,
    DeptId INT NULL,
    SubDeptId INT NULL,
    MsgType INT NULL,
    DpetName NVARCHAR(100) NULL,
    EmailTo NVARCHAR(500) NULL,
    MSGText NVARCHAR(MAX) NULL,
    RefId NVARCHAR(50) NULL,
    BookingNo NVARCHAR(50) NULL,
    BillNo NVARCHAR(50) NULL,
    ReportName NVARCHAR(200) NULL,
    NightAuditDate DATETIME NULL,
    SendDate DATETIME NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_Email_MSG_Log (
    Id INT NULL,
    BranchId INT NULL,
    DeptId INT NULL,
    SubDeptId INT NULL,
    MsgType INT NULL,
    DpetName NVARCHAR(100) NULL,
    EmailTo NVARCHAR(500) NULL,
    MSGText NVARCHAR(MAX) NULL,
    RefId NVARCHAR(50) NULL,
    BookingNo NVARCHAR(50) NULL,
    BillNo NVARCHAR(50) NULL,
    ReportName NVARCHAR(200) NULL,
    NightAuditDate DATETIME NULL,
    SendDate DATETIME NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE EmailSettingMaster (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    EmailId NVARCHAR(100) NULL,
    Password NVARCHAR(100) NULL,
    SmtpHost NVARCHAR(100) NULL,
    SmtpPort INT NULL,
    EmailCC NVARCHAR(500) NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_EmailSettingMaster (
    ID INT NULL,
    BranchId INT NULL,
    EmailId NVARCHAR(100) NULL,
    Password NVARCHAR(100) NULL,
    SmtpHost NVARCHAR(100) NULL,
    SmtpPort INT NULL,
    EmailCC NVARCHAR(500) NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE FinancialYearMaster (
    FinancialYearID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (FinancialYearID, BranchId)
);
CREATE TABLE Z_Temp_FinancialYearMaster (
    FinancialYearID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE FnBOfferSettingItem (
    OSCId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OSCId, BranchId)
);
CREATE TABLE Z_Temp_FnBOfferSettingItem (
    OSCId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE FnBOfferSettingItemOffer (
    OSCI_Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OSCI_Id, BranchId)
);
CREATE TABLE Z_Temp_FnBOfferSettingItemOffer (
    OSCI_Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE FnbSessionSetting (
    sid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (sid, BranchId)
);
CREATE TABLE Z_Temp_FnbSessionSetting (
    sid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Guest_Master (
    GuestId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GuestId, BranchId)
);
CREATE TABLE Z_Temp_Guest_Master (
    GuestId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Guest_MasterAdv (
    GuestId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GuestId, BranchId)
);
CREATE TABLE Z_Temp_Guest_MasterAdv (
    GuestId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE GuestMaster (
    GuestId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GuestId, BranchId)
);
CREATE TABLE Z_Temp_GuestMaster (
    GuestId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE GuestMasterLnk (
    GuestIdLnk INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GuestIdLnk, BranchId)
);
CREATE TABLE Z_Temp_GuestMasterLnk (
    GuestIdLnk INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE GuestMasterReservation (
    GuestId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GuestId, BranchId)
);
CREATE TABLE Z_Temp_GuestMasterReservation (
    GuestId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE GuestServicesStatus (
    GSSId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GSSId, BranchId)
);
CREATE TABLE Z_Temp_GuestServicesStatus (
    GSSId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE HouseKeeping (
    HKId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (HKId, BranchId)
);
CREATE TABLE Z_Temp_HouseKeeping (
    HKId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE ImagePathSetting (
    PathId INT NOT NULL,
    BranchId INT NOT NULL,
    ImagePath NVARCHAR(500) NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PathId, BranchId)
);
CREATE TABLE Z_Temp_ImagePathSetting (
    PathId INT NULL,
    BranchId INT NULL,
    ImagePath NVARCHAR(500) NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE issue_laundry_rateDefine (
    ILRDId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ILRDId, BranchId)
);
CREATE TABLE Z_Temp_issue_laundry_rateDefine (
    ILRDId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE IssueMaster (
    IssueID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (IssueID, BranchId)
);
CREATE TABLE Z_Temp_IssueMaster (
    IssueID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE IssueMaster_Laundary (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_IssueMaster_Laundary (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE IssueMaster_Maintainance (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_IssueMaster_Maintainance (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE IssueMasterReturn (
    IssueReturnID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (IssueReturnID, BranchId)
);
CREATE TABLE Z_Temp_IssueMasterReturn (
    IssueReturnID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE IssueMasterTransction (
    TransID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TransID, BranchId)
);
CREATE TABLE Z_Temp_IssueMasterTransction (
    TransID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE IssueMasterTransction_Laundary (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_IssueMasterTransction_Laundary (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE IssueMasterTransction_Maintainance (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_IssueMasterTransction_Maintainance (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE IssueSetting (
    TransID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TransID, BranchId)
);
CREATE TABLE Z_Temp_IssueSetting (
    TransID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE IssueTransctionReturn (
    TransID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TransID, BranchId)
);
CREATE TABLE Z_Temp_IssueTransctionReturn (
    TransID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE ItemCategoryMaster (
    ItemCatID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ItemCatID, BranchId)
);
CREATE TABLE Z_Temp_ItemCategoryMaster (
    ItemCatID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE ItemCategorySetting (
    ICSId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ICSId, BranchId)
);
CREATE TABLE Z_Temp_ItemCategorySetting (
    ICSId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE ItemLedgerHeadLinking (
    ItemID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ItemID, BranchId)
);
CREATE TABLE Z_Temp_ItemLedgerHeadLinking (
    ItemID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE ItemManualConsumtion (
    IMCId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (IMCId, BranchId)
);
CREATE TABLE Z_Temp_ItemManualConsumtion (
    IMCId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE ItemPrepareSale_Receving (
    TransID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TransID, BranchId)
);
CREATE TABLE Z_Temp_ItemPrepareSale_Receving (
    TransID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE KotPrinterSetting (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_KotPrinterSetting (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE LogInlog (
    UserLoginId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserLoginId, BranchId)
);
CREATE TABLE Z_Temp_LogInlog (
    UserLoginId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE LogInMaster (
    UserId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserId, BranchId)
);
CREATE TABLE Z_Temp_LogInMaster (
    UserId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MaintainanceItemConsumption (
    ICId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ICId, BranchId)
);
CREATE TABLE Z_Temp_MaintainanceItemConsumption (
    ICId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MasterCommonCode (
    CCMId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CCMId, BranchId)
);
CREATE TABLE Z_Temp_MasterCommonCode (
    CCMId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MasterLevel (
    CommonId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CommonId, BranchId)
);
CREATE TABLE Z_Temp_MasterLevel (
    CommonId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MasterLevel0 (
    CommonId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CommonId, BranchId)
);
CREATE TABLE Z_Temp_MasterLevel0 (
    CommonId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MasterLevel1 (
    CommonId INT NOT NULL,
    BranchId INT NOT NULL,
    CountryName NVARCHAR(100) NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CommonId, BranchId)
);
CREATE TABLE Z_Temp_MasterLevel1 (
    CommonId INT NULL,
    BranchId INT NULL,
    CountryName NVARCHAR(100) NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MasterLevel2 (
    CommonId1 INT NOT NULL,
    BranchId INT NOT NULL,
    StateName NVARCHAR(100) NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CommonId1, BranchId)
);
CREATE TABLE Z_Temp_MasterLevel2 (
    CommonId1 INT NULL,
    BranchId INT NULL,
    StateName NVARCHAR(100) NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MasterLevel3 (
    CommonId2 INT NOT NULL,
    BranchId INT NOT NULL,
    CityName NVARCHAR(100) NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CommonId2, BranchId)
);
CREATE TABLE Z_Temp_MasterLevel3 (
    CommonId2 INT NULL,
    BranchId INT NULL,
    CityName NVARCHAR(100) NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MasterSetting (
    MSId INT NOT NULL,
    BranchId INT NOT NULL,
    Type INT NULL,
    Val1 NVARCHAR(50) NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MSId, BranchId)
);
CREATE TABLE Z_Temp_MasterSetting (
    MSId INT NULL,
    BranchId INT NULL,
    Type INT NULL,
    Val1 NVARCHAR(50) NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MasterSettings (
    MSID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MSID, BranchId)
);
CREATE TABLE Z_Temp_MasterSettings (
    MSID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Membership_Followup (
    Followupid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Followupid, BranchId)
);
CREATE TABLE Z_Temp_Membership_Followup (
    Followupid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Membership_Query (
    QueryID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (QueryID, BranchId)
);
CREATE TABLE Z_Temp_Membership_Query (
    QueryID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Membership_Query_Service (
    ServiceID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ServiceID, BranchId)
);
CREATE TABLE Z_Temp_Membership_Query_Service (
    ServiceID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Membership_Query_Service_Delete (
    ServiceIDLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ServiceIDLog, BranchId)
);
CREATE TABLE Z_Temp_Membership_Query_Service_Delete (
    ServiceIDLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Membership_Query_Service_Details (
    SDID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SDID, BranchId)
);
CREATE TABLE Z_Temp_Membership_Query_Service_Details (
    SDID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Membership_QueryRemark (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_Membership_QueryRemark (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItem_Group_Master (
    MenuGroupID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MenuGroupID, BranchId)
);
CREATE TABLE Z_Temp_MenuItem_Group_Master (
    MenuGroupID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItem_Group_Setting (
    Menu_GroupId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Menu_GroupId, BranchId)
);
CREATE TABLE Z_Temp_MenuItem_Group_Setting (
    Menu_GroupId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItemMaster (
    ItemId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ItemId, BranchId)
);
CREATE TABLE Z_Temp_MenuItemMaster (
    ItemId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItemMasterLog (
    LogItemId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (LogItemId, BranchId)
);
CREATE TABLE Z_Temp_MenuItemMasterLog (
    LogItemId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuitemMasterRateLog (
    LogID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (LogID, BranchId)
);
CREATE TABLE Z_Temp_MenuitemMasterRateLog (
    LogID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItemRateLog (
    LogId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (LogId, BranchId)
);
CREATE TABLE Z_Temp_MenuItemRateLog (
    LogId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItemSetting (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_MenuItemSetting (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItemSetting_Laundry (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_MenuItemSetting_Laundry (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItemSettingLog (
    IDLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (IDLog, BranchId)
);
CREATE TABLE Z_Temp_MenuItemSettingLog (
    IDLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItemSettingUpdate (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_MenuItemSettingUpdate (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItemsGroupSetting (
    MIGSId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MIGSId, BranchId)
);
CREATE TABLE Z_Temp_MenuItemsGroupSetting (
    MIGSId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuItemType (
    MenuTypeID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MenuTypeID, BranchId)
);
CREATE TABLE Z_Temp_MenuItemType (
    MenuTypeID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuLevel (
    MenuId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MenuId, BranchId)
);
CREATE TABLE Z_Temp_MenuLevel (
    MenuId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuLevel2 (
    SubMenuId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SubMenuId, BranchId)
);
CREATE TABLE Z_Temp_MenuLevel2 (
    SubMenuId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MenuLevel3 (
    SubSubMenuId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SubSubMenuId, BranchId)
);
CREATE TABLE Z_Temp_MenuLevel3 (
    SubSubMenuId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE MMS_AddLossDamage (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_MMS_AddLossDamage (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Mobile_MSG (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_Mobile_MSG (
    Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Mobile_MSG_Log (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_Mobile_MSG_Log (
    Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE NCDepartmentMaster (
    DepartmentID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (DepartmentID, BranchId)
);
CREATE TABLE Z_Temp_NCDepartmentMaster (
    DepartmentID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE NightAudit (
    NightAuditId INT NOT NULL,
    BranchId INT NOT NULL,
    NightAuditDate DATETIME NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (NightAuditId, BranchId)
);
CREATE TABLE Z_Temp_NightAudit (
    NightAuditId INT NULL,
    BranchId INT NULL,
    NightAuditDate DATETIME NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE NightAuditCancel (
    NightAuditCancelId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (NightAuditCancelId, BranchId)
);
CREATE TABLE Z_Temp_NightAuditCancel (
    NightAuditCancelId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OrderMaster (
    OMId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OMId, BranchId)
);
CREATE TABLE Z_Temp_OrderMaster (
    OMId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OrderMasterBill (
    OMIdBill INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OMIdBill, BranchId)
);
CREATE TABLE Z_Temp_OrderMasterBill (
    OMIdBill INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OrderMasterLog (
    OMIdLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OMIdLog, BranchId)
);
CREATE TABLE Z_Temp_OrderMasterLog (
    OMIdLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OrderMasterReturn (
    OMRId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OMRId, BranchId)
);
CREATE TABLE Z_Temp_OrderMasterReturn (
    OMRId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OrderTransaction (
    OTId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OTId, BranchId)
);
CREATE TABLE Z_Temp_OrderTransaction (
    OTId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OrderTransactionBill (
    OTIdBill INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OTIdBill, BranchId)
);
CREATE TABLE Z_Temp_OrderTransactionBill (
    OTIdBill INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OrderTransactionCopy (
    OTId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OTId, BranchId)
);
CREATE TABLE Z_Temp_OrderTransactionCopy (
    OTId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OrderTransactionLog (
    OTIdLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OTIdLog, BranchId)
);
CREATE TABLE Z_Temp_OrderTransactionLog (
    OTIdLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OrderTransactionReturn (
    OTRId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OTRId, BranchId)
);
CREATE TABLE Z_Temp_OrderTransactionReturn (
    OTRId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Other_Services_Client (
    OSC_id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OSC_id, BranchId)
);
CREATE TABLE Z_Temp_Other_Services_Client (
    OSC_id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Other_Services_ClientAdv (
    OSC_id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OSC_id, BranchId)
);
CREATE TABLE Z_Temp_Other_Services_ClientAdv (
    OSC_id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Other_Services_ClientBill (
    OSC_idBill INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OSC_idBill, BranchId)
);
CREATE TABLE Z_Temp_Other_Services_ClientBill (
    OSC_idBill INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Other_Services_Master (
    OSM_id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OSM_id, BranchId)
);
CREATE TABLE Z_Temp_Other_Services_Master (
    OSM_id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OutletMaster (
    OMId INT NOT NULL,
    BranchId INT NOT NULL,
    OutletId_PB NVARCHAR(50) NULL,
    OutletName NVARCHAR(100) NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OMId, BranchId)
);
CREATE TABLE Z_Temp_OutletMaster (
    OMId INT NULL,
    BranchId INT NULL,
    OutletId_PB NVARCHAR(50) NULL,
    OutletName NVARCHAR(100) NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE OutletMasterBill (
    OMBId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (OMBId, BranchId)
);
CREATE TABLE Z_Temp_OutletMasterBill (
    OMBId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Po_Instruction_Details (
    InsID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (InsID, BranchId)
);
CREATE TABLE Z_Temp_Po_Instruction_Details (
    InsID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE PrinterBSK (
    PrinterId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PrinterId, BranchId)
);
CREATE TABLE Z_Temp_PrinterBSK (
    PrinterId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE PrinterMaster (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_PrinterMaster (
    Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Purchase (
    PurchaseID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PurchaseID, BranchId)
);
CREATE TABLE Z_Temp_Purchase (
    PurchaseID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Purchase_DetailsItem (
    PurchaseTransID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PurchaseTransID, BranchId)
);
CREATE TABLE Z_Temp_Purchase_DetailsItem (
    PurchaseTransID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Purchase_DetailsItem_LOG (
    TransID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TransID, BranchId)
);
CREATE TABLE Z_Temp_Purchase_DetailsItem_LOG (
    TransID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Purchase_LOG (
    TransID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TransID, BranchId)
);
CREATE TABLE Z_Temp_Purchase_LOG (
    TransID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE PurchaseOrder (
    PurchaseOrderId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PurchaseOrderId, BranchId)
);
CREATE TABLE Z_Temp_PurchaseOrder (
    PurchaseOrderId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE PurchaseOrderTrans (
    PurchaseOrderTransId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PurchaseOrderTransId, BranchId)
);
CREATE TABLE Z_Temp_PurchaseOrderTrans (
    PurchaseOrderTransId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE PurchaseReturn (
    PurchaseReturnID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PurchaseReturnID, BranchId)
);
CREATE TABLE Z_Temp_PurchaseReturn (
    PurchaseReturnID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE PurchaseReturn_Items (
    TransID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TransID, BranchId)
);
CREATE TABLE Z_Temp_PurchaseReturn_Items (
    TransID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE PurchaseReturn_ItemsLog (
    TransLogID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TransLogID, BranchId)
);
CREATE TABLE Z_Temp_PurchaseReturn_ItemsLog (
    TransLogID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE PurchaseReturnLog (
    PurchaseReturnLogID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PurchaseReturnLogID, BranchId)
);
CREATE TABLE Z_Temp_PurchaseReturnLog (
    PurchaseReturnLogID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE PurchaseTransaction (
    PTId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (PTId, BranchId)
);
CREATE TABLE Z_Temp_PurchaseTransaction (
    PTId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE QueryText (
    QueryID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (QueryID, BranchId)
);
CREATE TABLE Z_Temp_QueryText (
    QueryID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE ReceptionMaster (
    ReceptionId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ReceptionId, BranchId)
);
CREATE TABLE Z_Temp_ReceptionMaster (
    ReceptionId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE ReceptionSetting (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_ReceptionSetting (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Recipe_ItemStockRateSetting (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_Recipe_ItemStockRateSetting (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE ReminderMaster (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_ReminderMaster (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RequirementDepartment (
    Req_Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Req_Id, BranchId)
);
CREATE TABLE Z_Temp_RequirementDepartment (
    Req_Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RequirementDepartmentTrans (
    Trans_Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Trans_Id, BranchId)
);
CREATE TABLE Z_Temp_RequirementDepartmentTrans (
    Trans_Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Room_Linked (
    LUId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (LUId, BranchId)
);
CREATE TABLE Z_Temp_Room_Linked (
    LUId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Room_Linked_Booking (
    RLBId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RLBId, BranchId)
);
CREATE TABLE Z_Temp_Room_Linked_Booking (
    RLBId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomBookingMaster (
    RoomDailyId INT NOT NULL,
    BranchId INT NOT NULL,
    BookingNo NVARCHAR(50) NULL,
    Email NVARCHAR(100) NULL,
    ArrivalDate DATE NULL,
    AdvanceAmount DECIMAL(18,2) NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomDailyId, BranchId)
);
CREATE TABLE Z_Temp_RoomBookingMaster (
    RoomDailyId INT NULL,
    BranchId INT NULL,
    BookingNo NVARCHAR(50) NULL,
    Email NVARCHAR(100) NULL,
    ArrivalDate DATE NULL,
    AdvanceAmount DECIMAL(18,2) NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomCategoryMaster (
    RoomCategoryId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomCategoryId, BranchId)
);
CREATE TABLE Z_Temp_RoomCategoryMaster (
    RoomCategoryId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomDailyMaster (
    RoomDailyId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomDailyId, BranchId)
);
CREATE TABLE Z_Temp_RoomDailyMaster (
    RoomDailyId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomDailyMasterBill (
    RoomDailyIdBill INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomDailyIdBill, BranchId)
);
CREATE TABLE Z_Temp_RoomDailyMasterBill (
    RoomDailyIdBill INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomDailyMasterLnk (
    RoomDailyIdLnk INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomDailyIdLnk, BranchId)
);
CREATE TABLE Z_Temp_RoomDailyMasterLnk (
    RoomDailyIdLnk INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomDailyMasterLog (
    RoomDailyIdLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomDailyIdLog, BranchId)
);
CREATE TABLE Z_Temp_RoomDailyMasterLog (
    RoomDailyIdLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomDailyMasterLog_delete (
    RoomDailyIdLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomDailyIdLog, BranchId)
);
CREATE TABLE Z_Temp_RoomDailyMasterLog_delete (
    RoomDailyIdLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomDailyMasterReservation (
    RoomDailyRId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomDailyRId, BranchId)
);
CREATE TABLE Z_Temp_RoomDailyMasterReservation (
    RoomDailyRId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomNoMaster (
    RoomId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomId, BranchId)
);
CREATE TABLE Z_Temp_RoomNoMaster (
    RoomId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomPlanTypeMaster (
    RoomPlanTypeId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomPlanTypeId, BranchId)
);
CREATE TABLE Z_Temp_RoomPlanTypeMaster (
    RoomPlanTypeId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomShift (
    RSId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RSId, BranchId)
);
CREATE TABLE Z_Temp_RoomShift (
    RSId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomTariffMaster (
    RoomTariffId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomTariffId, BranchId)
);
CREATE TABLE Z_Temp_RoomTariffMaster (
    RoomTariffId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE RoomTypeMaster (
    RoomTypeId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoomTypeId, BranchId)
);
CREATE TABLE Z_Temp_RoomTypeMaster (
    RoomTypeId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE SerialNoCR (
    SNo INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SNo, BranchId)
);
CREATE TABLE Z_Temp_SerialNoCR (
    SNo INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE SerialNoSetting (
    SNo INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SNo, BranchId)
);
CREATE TABLE Z_Temp_SerialNoSetting (
    SNo INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Service_Booking_Master (
    Booking_id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Booking_id, BranchId)
);
CREATE TABLE Z_Temp_Service_Booking_Master (
    Booking_id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Service_Booking_MasterBill (
    Booking_idBill INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Booking_idBill, BranchId)
);
CREATE TABLE Z_Temp_Service_Booking_MasterBill (
    Booking_idBill INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Service_Booking_Transaction (
    Transaction_Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Transaction_Id, BranchId)
);
CREATE TABLE Z_Temp_Service_Booking_Transaction (
    Transaction_Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Service_Booking_TransactionBill (
    Transaction_IdBill INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Transaction_IdBill, BranchId)
);
CREATE TABLE Z_Temp_Service_Booking_TransactionBill (
    Transaction_IdBill INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Services_Booking_Master (
    Booking_id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Booking_id, BranchId)
);
CREATE TABLE Z_Temp_Services_Booking_Master (
    Booking_id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Services_Booking_MasterBill (
    Booking_idBill INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Booking_idBill, BranchId)
);
CREATE TABLE Z_Temp_Services_Booking_MasterBill (
    Booking_idBill INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Services_Booking_Transaction (
    Transaction_Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Transaction_Id, BranchId)
);
CREATE TABLE Z_Temp_Services_Booking_Transaction (
    Transaction_Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Services_Booking_TransactionBill (
    Transaction_IdBill INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Transaction_IdBill, BranchId)
);
CREATE TABLE Z_Temp_Services_Booking_TransactionBill (
    Transaction_IdBill INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Services_Master (
    Services_id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Services_id, BranchId)
);
CREATE TABLE Z_Temp_Services_Master (
    Services_id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Services_Transaction (
    ST_id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ST_id, BranchId)
);
CREATE TABLE Z_Temp_Services_Transaction (
    ST_id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE SettlementDepartment (
    SDId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SDId, BranchId)
);
CREATE TABLE Z_Temp_SettlementDepartment (
    SDId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE SettlementDepartment2 (
    SDId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SDId, BranchId)
);
CREATE TABLE Z_Temp_SettlementDepartment2 (
    SDId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE SettlementDepartment2Log (
    SDIdLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SDIdLog, BranchId)
);
CREATE TABLE Z_Temp_SettlementDepartment2Log (
    SDIdLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE SettlementDepartmentBill (
    SDIdBill INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SDIdBill, BranchId)
);
CREATE TABLE Z_Temp_SettlementDepartmentBill (
    SDIdBill INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE SettlementDepartmentLog (
    SDIdLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SDIdLog, BranchId)
);
CREATE TABLE Z_Temp_SettlementDepartmentLog (
    SDIdLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE SMSSettingMaster (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_SMSSettingMaster (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE StockItemMaster (
    SIMId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SIMId, BranchId)
);
CREATE TABLE Z_Temp_StockItemMaster (
    SIMId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE SubCategoryMaster (
    SubCategoryid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SubCategoryid, BranchId)
);
CREATE TABLE Z_Temp_SubCategoryMaster (
    SubCategoryid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE SubUnitMaster (
    ID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ID, BranchId)
);
CREATE TABLE Z_Temp_SubUnitMaster (
    ID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Supplier_Item_Setting (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_Supplier_Item_Setting (
    Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Table_Master (
    TableId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TableId, BranchId)
);
CREATE TABLE Z_Temp_Table_Master (
    TableId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TableAccess (
    TAId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TAId, BranchId)
);
CREATE TABLE Z_Temp_TableAccess (
    TAId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TaxationDepartment (
    TXID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TXID, BranchId)
);
CREATE TABLE Z_Temp_TaxationDepartment (
    TXID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TaxationDepartmentBill (
    TXIDBill INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TXIDBill, BranchId)
);
CREATE TABLE Z_Temp_TaxationDepartmentBill (
    TXIDBill INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TaxLogMaster (
    TaxLogId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TaxLogId, BranchId)
);
CREATE TABLE Z_Temp_TaxLogMaster (
    TaxLogId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TaxLogTrans (
    TaxLogTransId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TaxLogTransId, BranchId)
);
CREATE TABLE Z_Temp_TaxLogTrans (
    TaxLogTransId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TaxMaster (
    TaxId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TaxId, BranchId)
);
CREATE TABLE Z_Temp_TaxMaster (
    TaxId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TBL_DiscountUserRights (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_TBL_DiscountUserRights (
    Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_HouseKeeping_Consumption (
    cid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (cid, BranchId)
);
CREATE TABLE Z_Temp_tbl_HouseKeeping_Consumption (
    cid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_item_barcode_master (
    StockId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (StockId, BranchId)
);
CREATE TABLE Z_Temp_tbl_item_barcode_master (
    StockId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Tbl_Item_Westage_master (
    wid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (wid, BranchId)
);
CREATE TABLE Z_Temp_Tbl_Item_Westage_master (
    wid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_lost_found_item (
    id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (id, BranchId)
);
CREATE TABLE Z_Temp_tbl_lost_found_item (
    id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TBL_Physical_Stock_Varification (
    StockID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (StockID, BranchId)
);
CREATE TABLE Z_Temp_TBL_Physical_Stock_Varification (
    StockID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_primaryGroup_heads (
    head_id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (head_id, BranchId)
);
CREATE TABLE Z_Temp_tbl_primaryGroup_heads (
    head_id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TBL_Recipe_Consumption (
    TRCId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TRCId, BranchId)
);
CREATE TABLE Z_Temp_TBL_Recipe_Consumption (
    TRCId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_recipe_items_master (
    Tid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Tid, BranchId)
);
CREATE TABLE Z_Temp_tbl_recipe_items_master (
    Tid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_recipe_items_master_log (
    Tid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Tid, BranchId)
);
CREATE TABLE Z_Temp_tbl_recipe_items_master_log (
    Tid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_recipe_items_master_Report (
    Tid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Tid, BranchId)
);
CREATE TABLE Z_Temp_tbl_recipe_items_master_Report (
    Tid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_recipe_master (
    Recipeid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Recipeid, BranchId)
);
CREATE TABLE Z_Temp_tbl_recipe_master (
    Recipeid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_recipe_master_Log (
    RecipeLogID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RecipeLogID, BranchId)
);
CREATE TABLE Z_Temp_tbl_recipe_master_Log (
    RecipeLogID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_Room_inventory (
    cid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (cid, BranchId)
);
CREATE TABLE Z_Temp_tbl_Room_inventory (
    cid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Tbl_StatusAll (
    TSAId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TSAId, BranchId)
);
CREATE TABLE Z_Temp_Tbl_StatusAll (
    TSAId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tbl_User_Editing_Rights (
    RID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RID, BranchId)
);
CREATE TABLE Z_Temp_tbl_User_Editing_Rights (
    RID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TBL_Void_Reason_Master (
    ReasonID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ReasonID, BranchId)
);
CREATE TABLE Z_Temp_TBL_Void_Reason_Master (
    ReasonID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Tbl_Voucher_Master (
    Voucherid INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Voucherid, BranchId)
);
CREATE TABLE Z_Temp_Tbl_Voucher_Master (
    Voucherid INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Tbl_Voucher_MasterDelete (
    FinancialYearID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (FinancialYearID, BranchId)
);
CREATE TABLE Z_Temp_Tbl_Voucher_MasterDelete (
    FinancialYearID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Tbl_Voucher_MasterDeleteSp (
    FinancialYearID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (FinancialYearID, BranchId)
);
CREATE TABLE Z_Temp_Tbl_Voucher_MasterDeleteSp (
    FinancialYearID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Tbl_Voucher_MasterLog (
    VoucheridLog INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (VoucheridLog, BranchId)
);
CREATE TABLE Z_Temp_Tbl_Voucher_MasterLog (
    VoucheridLog INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tblBooking (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_tblBooking (
    Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tblClient (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_tblClient (
    Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tblClientRenew (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_tblClientRenew (
    Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TBLFieldSetting (
    FieldID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (FieldID, BranchId)
);
CREATE TABLE Z_Temp_TBLFieldSetting (
    FieldID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TblKotTransfer (
    TID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TID, BranchId)
);
CREATE TABLE Z_Temp_TblKotTransfer (
    TID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tblMenuItemSetting (
    MIS_Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MIS_Id, BranchId)
);
CREATE TABLE Z_Temp_tblMenuItemSetting (
    MIS_Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE tblOffersSend (
    Id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, BranchId)
);
CREATE TABLE Z_Temp_tblOffersSend (
    Id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TelephoneDirectory (
    TDId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TDId, BranchId)
);
CREATE TABLE Z_Temp_TelephoneDirectory (
    TDId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TypeNames (
    TNId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TNId, BranchId)
);
CREATE TABLE Z_Temp_TypeNames (
    TNId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE TypeNames1 (
    TNId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TNId, BranchId)
);
CREATE TABLE Z_Temp_TypeNames1 (
    TNId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Unit_Master (
    UnitId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UnitId, BranchId)
);
CREATE TABLE Z_Temp_Unit_Master (
    UnitId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UpdateLogMaster (
    UpdateID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UpdateID, BranchId)
);
CREATE TABLE Z_Temp_UpdateLogMaster (
    UpdateID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UpdateLogTransactionMaster (
    TransactionID INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TransactionID, BranchId)
);
CREATE TABLE Z_Temp_UpdateLogTransactionMaster (
    TransactionID INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UserForm (
    UFormId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UFormId, BranchId)
);
CREATE TABLE Z_Temp_UserForm (
    UFormId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UserLogMaster (
    UserLogId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserLogId, BranchId)
);
CREATE TABLE Z_Temp_UserLogMaster (
    UserLogId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UserMenu (
    MenuId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (MenuId, BranchId)
);
CREATE TABLE Z_Temp_UserMenu (
    MenuId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UserRights (
    URId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (URId, BranchId)
);
CREATE TABLE Z_Temp_UserRights (
    URId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UserRightsForm (
    URId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (URId, BranchId)
);
CREATE TABLE Z_Temp_UserRightsForm (
    URId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UserRole_Master (
    RoleId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (RoleId, BranchId)
);
CREATE TABLE Z_Temp_UserRole_Master (
    RoleId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UserSubMenu (
    SubMenuId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SubMenuId, BranchId)
);
CREATE TABLE Z_Temp_UserSubMenu (
    SubMenuId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UserSubSubMenu (
    SubSubMenuId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SubSubMenuId, BranchId)
);
CREATE TABLE Z_Temp_UserSubSubMenu (
    SubSubMenuId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE UserTypeNames (
    UtnId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UtnId, BranchId)
);
CREATE TABLE Z_Temp_UserTypeNames (
    UtnId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE Waiter_Master (
    W_id INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (W_id, BranchId)
);
CREATE TABLE Z_Temp_Waiter_Master (
    W_id INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
CREATE TABLE WorkExcelSheet (
    WorkId INT NOT NULL,
    BranchId INT NOT NULL,
    ServerUpdate1 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (WorkId, BranchId)
);
CREATE TABLE Z_Temp_WorkExcelSheet (
    WorkId INT NULL,
    BranchId INT NULL,
    ServerUpdate1 INT NULL
);
GO
-- The upload's column lists for one table: its columns in table order, and the SET list that the
-- server's UPDATE d1 ... FROM <table> d1 INNER JOIN Z_Temp_<table> d2 applies.
CREATE PROCEDURE Set_XMLdata1_TypeIUD @TableName NVARCHAR(128)
AS
BEGIN
    SELECT STRING_AGG(CAST(COLUMN_NAME AS NVARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY ORDINAL_POSITION) AS ColumnList
    FROM INFORMATION_SCHEMA.COLUMNS WHERE LOWER(TABLE_NAME) = LOWER(@TableName);
    SELECT STRING_AGG(CAST(CONCAT(COLUMN_NAME, '=d2.', COLUMN_NAME) AS NVARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY ORDINAL_POSITION) AS SetList
    FROM INFORMATION_SCHEMA.COLUMNS WHERE LOWER(TABLE_NAME) = LOWER(@TableName);
END
GO

-- Reservations of the branch that are due for the advance alert: arriving within the alert
-- template's Days, no advance paid, and no alert mail logged for them yet.
CREATE PROCEDURE Get_AdvanceBookingAmount1 @BranchId INT
AS
BEGIN
    SELECT rb.RoomDailyId, rb.BookingNo, rb.Email
    FROM RoomBookingMaster rb
    INNER JOIN Email_MSG em ON em.BranchId = rb.BranchId AND em.DpetName = 'Reservation Advance Alert'
    WHERE rb.BranchId = @BranchId AND ISNULL(rb.AdvanceAmount, 0) = 0
      AND DATEDIFF(DAY, GETDATE(), rb.ArrivalDate) BETWEEN 0 AND em.Days
      AND NOT EXISTS (SELECT 1 FROM Email_MSG_Log ml WHERE ml.BranchId = rb.BranchId AND ml.DpetName = 'Reservation Advance Alert'
                      AND ml.RefId = CAST(rb.RoomDailyId AS NVARCHAR(50)))
    ORDER BY rb.RoomDailyId;
END
GO

-- The branch's night-audit report mails not yet logged for the audit date @Date; the outlet is
-- the department's SubDeptId.
CREATE PROCEDURE GET_Email_MSG_Log @BranchId INT, @Date DATETIME
AS
BEGIN
    SELECT em.DeptId, em.SubDeptId, em.DpetName, em.Other, em.MSGText, ISNULL(om.OutletName, '') AS OutletName
    FROM Email_MSG em
    LEFT JOIN OutletMaster om ON om.OMId = em.SubDeptId AND om.BranchId = em.BranchId
    WHERE em.BranchId = @BranchId AND em.DpetName <> 'Reservation Advance Alert'
      AND NOT EXISTS (SELECT 1 FROM Email_MSG_Log ml WHERE ml.BranchId = em.BranchId AND ml.DeptId = em.DeptId
                      AND ml.SubDeptId = em.SubDeptId AND ml.NightAuditDate = @Date)
    ORDER BY em.Id;
END
GO
