-- Stand-in for the hotel application's own setup of the branch's local database (catalog TelvaRio),
-- loaded after db/TelvaRio.sql by stubs/start: one active branch with its country, state and city,
-- its image (report) path, upload switched on (MasterSetting Type 133 = 1), a night audit, the mail
-- account and templates, reservations, an outlet, delivery guests and a few pending rows.
-- $(ReportFolder) and $(PromotionUrl) are filled in by the loader from the environment.

INSERT INTO MasterLevel1 (CommonId, BranchId, CountryName) VALUES (1, 1, N'India');
INSERT INTO MasterLevel2 (CommonId1, BranchId, StateName) VALUES (10, 1, N'Goa');
INSERT INTO MasterLevel3 (CommonId2, BranchId, CityName) VALUES (100, 1, N'Panaji');
INSERT INTO BranchRegistration (BranchId, PropertyCode, BookingUrl, Status, BranchCountry, BranchState, BranchCity)
VALUES (1, N'TRV-GOA-01', N'$(PromotionUrl)', 1, 1, 10, 100);
-- A closed branch: its rows stay where they are.
INSERT INTO BranchRegistration (BranchId, PropertyCode, BookingUrl, Status, BranchCountry, BranchState, BranchCity)
VALUES (2, N'TRV-GOA-02', N'$(PromotionUrl)', 0, 1, 10, 100);
INSERT INTO ImagePathSetting (PathId, BranchId, ImagePath) VALUES (1, 1, N'$(ReportFolder)');
INSERT INTO MasterSetting (MSId, BranchId, Type, Val1) VALUES (1, 1, 133, N'1');
INSERT INTO NightAudit (NightAuditId, BranchId, NightAuditDate) VALUES (1, 1, '2026-12-13');
INSERT INTO NightAudit (NightAuditId, BranchId, NightAuditDate) VALUES (2, 1, '2026-12-14');

INSERT INTO EmailSettingMaster (ID, BranchId, EmailId, Password, SmtpHost, SmtpPort, EmailCC)
VALUES (1, 1, N'frontoffice@telvario.test', N'mail-password', N'127.0.0.1', 2525, N'accounts@telvario.test');
INSERT INTO Email_MSG (Id, BranchId, DeptId, SubDeptId, DpetName, MsgSub, MSGText, Other, Days)
VALUES (1, 1, 1, 0, N'Reservation Advance Alert', N'Advance payment due for your reservation', N'', N'', 3);
INSERT INTO Email_MSG (Id, BranchId, DeptId, SubDeptId, DpetName, MsgSub, MSGText, Other, Days)
VALUES (2, 1, 2, 0, N'Night Audit Report', N'', N'The night audit report is attached.', N'gm@telvario.test', 0);
INSERT INTO Email_MSG (Id, BranchId, DeptId, SubDeptId, DpetName, MsgSub, MSGText, Other, Days)
VALUES (3, 1, 3, 1, N'Restaurant Sales', N'', N'The restaurant sales report is attached.', N'fnb@telvario.test, gm@telvario.test', 0);

-- Due for the alert: arriving within 3 days with no advance; 502 has no email; 503 has paid; 504 is far off.
INSERT INTO RoomBookingMaster (RoomDailyId, BranchId, BookingNo, Email, ArrivalDate, AdvanceAmount)
VALUES (501, 1, N'BK-501', N'meera.iyer@example.test', DATEADD(DAY, 2, CAST(GETDATE() AS DATE)), 0);
INSERT INTO RoomBookingMaster (RoomDailyId, BranchId, BookingNo, Email, ArrivalDate, AdvanceAmount)
VALUES (502, 1, N'BK-502', N'', DATEADD(DAY, 1, CAST(GETDATE() AS DATE)), 0);
INSERT INTO RoomBookingMaster (RoomDailyId, BranchId, BookingNo, Email, ArrivalDate, AdvanceAmount)
VALUES (503, 1, N'BK-503', N'paid.guest@example.test', DATEADD(DAY, 2, CAST(GETDATE() AS DATE)), 5000);
INSERT INTO RoomBookingMaster (RoomDailyId, BranchId, BookingNo, Email, ArrivalDate, AdvanceAmount)
VALUES (504, 1, N'BK-504', N'later.guest@example.test', DATEADD(DAY, 30, CAST(GETDATE() AS DATE)), 0);

INSERT INTO OutletMaster (OMId, BranchId, OutletId_PB, OutletName) VALUES (1, 1, N'OUT-01', N'Sea Breeze');
-- Delivery guests: the third one's mobile number is short, so the promotion service refuses it.
INSERT INTO DeliveryOrderMaster (DeliveryID, BranchId, OutLetID, Name, EmailID, MobileNo, Dob, Doa)
VALUES (1, 1, 1, N'Asha Rao', N'asha.rao@example.test', N'9876543210', '1990-05-14', '2015-11-02');
INSERT INTO DeliveryOrderMaster (DeliveryID, BranchId, OutLetID, Name, EmailID, MobileNo, Dob, Doa)
VALUES (2, 1, 1, N'Vikram Nair', N'', N'9123456780', '1985-01-30', NULL);
INSERT INTO DeliveryOrderMaster (DeliveryID, BranchId, OutLetID, Name, EmailID, MobileNo, Dob, Doa)
VALUES (3, 1, 1, N'Kiran Das', N'', N'98765', '1992-07-21', NULL);

INSERT INTO AgentMaster (AgentId, BranchId) VALUES (1, 1);
INSERT INTO AgentMaster (AgentId, BranchId) VALUES (2, 1);
INSERT INTO AgentMaster (AgentId, BranchId) VALUES (1, 2);
GO
