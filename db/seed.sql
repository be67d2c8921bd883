-- Messages, function titles, class data, users and rights, and a small set of resources.
INSERT INTO MES_SYS_MESSAGE (MESSAGEID, MESSAGE) VALUES
('ANS-00002', 'Delete this record?'),
('ANS-00007', 'Leave this page without saving?'),
('ANS-00008', 'Delete version {0}?'),
('ANS-00009', 'Set version {0} on line?'),
('ANS-00011', 'Set version {0} off line?'),
('ANS-00012', 'Copy the items of version {0} into the new version?'),
('ANS-00018', 'Add version {0}?'),
('ERR-00001', '{0} already exists.'),
('ERR-00002', '{0} cannot be less than 0.'),
('ERR-00003', '{0} must be greater than 0.'),
('ERR-00004', '{0} is required and cannot contain spaces.'),
('ERR-00005', '{0} is not a valid value.'),
('ERR-00007', 'The value is longer than 255 characters.'),
('ERR-00015', 'No resource was found.'),
('ERR-00016', '{0} is outside its limits.'),
('ERR-00021', '{0} is required.'),
('ERR-00025', '{0} cannot be later than {1}.'),
('ERR-00027', '{0} cannot be less than {1}.'),
('ERR-00028', '{0} must be greater than {1}.'),
('ERR-00047', 'The report folder {0} does not exist.'),
('ERR-00048', '{0} must be a number.'),
('INF-00001', 'No data found.'),
('INF-00002', 'Saved successfully. {0}'),
('INF-00003', 'Added successfully. {0}'),
('INF-00005', 'Deleted successfully. {0}'),
('INF-00006', 'Updated successfully. {0}'),
('INF-00007', 'Set inactive. {0}'),
('INF-00008', 'Set active. {0}'),
('INF-00018', 'Export finished.'),
('INF-00020', 'Set off line. {0}'),
('INF-00021', 'Set on line. {0}'),
('WRN-00001', 'The record was changed by another user; query it again.'),
('WRN-00019', 'The active version cannot be deleted.'),
('WRN-00028', 'An active record cannot be deleted.'),
('WRN-00029', 'The active version cannot be changed.'),
('WRN-00031', '{0} has no PM base date.'),
('WRN-00035', '{0} must be a number.'),
('WRN-00049', 'Select a version first.'),
('WRN-00084', 'The PM class data is missing.'),
('WRN-00196', '{0} is not a valid date.');

INSERT INTO MES_SYS_FUNCTION (FUNCTIONNAME, CULTURE, TITLE) VALUES
('PMItem', 'en-US', 'PM Items'),
('PMPeriod', 'en-US', 'PM Periods'),
('PMGroup', 'en-US', 'PM Item Groups'),
('PMBase', 'en-US', 'PM Base Dates'),
('PMCountBase', 'en-US', 'PM Run Counts'),
('PMSetup', 'en-US', 'PM Setups'),
('PMPlan', 'en-US', 'PM Plans'),
('PMPlanNow', 'en-US', 'Due PM Plans'),
('PMRunBaseEnter', 'en-US', 'Run-Count PM Entry'),
('PMPlanHist', 'en-US', 'PM History'),
('PMFuturePlanQuery', 'en-US', 'Future PM Plans');

INSERT INTO MES_SYS_CLASS_DATA (CLASS, ITEM, VALUE) VALUES
('PM', 'EQPPM', 'PM'), ('PM', 'EQPFinishPM', 'IDLE'),
('PM', 'TOOLPM', 'PM'), ('PM', 'TOOLFinishPM', 'IDLE'),
('PM', 'CARPM', 'PM'), ('PM', 'CARFinishPM', 'IDLE'),
('DataType', 'NUMBER', 'NUMBER'), ('DataType', 'BOOLEAN', 'BOOLEAN'), ('DataType', 'CHAR', 'CHAR');

INSERT INTO MES_SEC_USER_PRFL (SEC_USER_PRFL_SID) VALUES ('ADMIN'), ('GUEST');
INSERT INTO MES_SEC_GRP (SEC_GRP_SID) VALUES ('PMADMIN');
INSERT INTO MES_SEC_GRP_USER (SEC_GRP_SID, SEC_USER_PRFL_SID) VALUES ('PMADMIN', 'ADMIN');
INSERT INTO MES_SEC_RIGHT (SEC_RIGHT_SID, CLASS, GROUPRIGHTS) VALUES
('F-PMBASE', 'Function', 'PMBase'), ('F-PMCOUNTBASE', 'Function', 'PMCountBase'),
('F-PMFUTURE', 'Function', 'PMFuturePlanQuery'), ('F-PMGROUP', 'Function', 'PMGroup'),
('F-PMITEM', 'Function', 'PMItem'), ('F-PMPERIOD', 'Function', 'PMPeriod'),
('F-PMPLAN', 'Function', 'PMPlan'), ('F-PMPLANHIST', 'Function', 'PMPlanHist'),
('F-PMSETUP', 'Function', 'PMSetup'), ('F-PMPLANNOW', 'Function', 'PMPlanNow'),
('F-PMRUNBASE', 'Function', 'PMRunBaseEnter'),
('ALM-EQP', 'ALMModule', 'EQPAlarm'), ('ALM-PM', 'ALMModule', 'PMAlarm');
INSERT INTO MES_SEC_GRP_RIGHT (SEC_GRP_SID, SEC_RIGHT_SID) SELECT 'PMADMIN', SEC_RIGHT_SID FROM MES_SEC_RIGHT;
INSERT INTO MES_ALM_TYPE (ALM_TYPE_SID, TYPE, SEC_RIGHT_SID, GROUPRIGHTS, STATUS) VALUES
('AT-EQPDOWN', 'EQPDown', 'ALM-EQP', 'EQPAlarm', 'Enable'),
('AT-EQPWARN', 'EQPWarning', 'ALM-EQP', 'EQPAlarm', 'Enable'),
('AT-PMDUE', 'PMDue', 'ALM-PM', 'PMAlarm', 'Enable'),
('AT-PMOLD', 'PMOld', 'ALM-PM', 'PMAlarm', 'Disable');

INSERT INTO MES_EQP_TYPE (EQP_TYPE_SID, TYPE, STATUS) VALUES ('ET-ETCH', 'ETCH', 'Enable'), ('ET-CVD', 'CVD', 'Enable');
INSERT INTO MES_EQP_EQP (EQP_EQP_SID, EQUIPMENT, EQP_TYPE_SID, STATUS, CURRENTSTATE, TAG) VALUES
('E-ETCH01', 'ETCH01', 'ET-ETCH', 'Enable', 'IDLE', 1),
('E-ETCH02', 'ETCH02', 'ET-ETCH', 'Enable', 'PM', 1),
('E-CVD01', 'CVD01', 'ET-CVD', 'Enable', 'RUN', 1);
INSERT INTO MES_EQP_GROUP (EQP_GROUP_SID, GROUPNAME, STATUS) VALUES ('EG-FAB1', 'FAB1', 'Enable'), ('EG-FAB2', 'FAB2', 'Enable');
INSERT INTO MES_EQP_GROUP_EQP (EQP_GROUP_SID, EQP_EQP_SID, EQUIPMENT) VALUES
('EG-FAB1', 'E-ETCH01', 'ETCH01'), ('EG-FAB1', 'E-ETCH02', 'ETCH02'), ('EG-FAB2', 'E-CVD01', 'CVD01');
INSERT INTO MES_TOOL_TYPE (TOOL_TYPE_SID, TYPE, STATUS) VALUES ('TT-MASK', 'MASK', 'Enable');
INSERT INTO MES_TOOL_MAST (TOOL_MAST_SID, TOOLNAME, TOOL_TYPE_SID, STATUS, CURRENTSTATE, TAG) VALUES
('T-MASK01', 'MASK01', 'TT-MASK', 'Enable', 'PM', 1), ('T-MASK02', 'MASK02', 'TT-MASK', 'Enable', 'IDLE', 1);
INSERT INTO MES_TOOL_GROUP (TOOL_GROUP_SID, GROUPNAME, STATUS) VALUES ('TG-MASKS', 'MASKS', 'Enable');
INSERT INTO MES_TOOL_GROUP_TOOL (TOOL_GROUP_SID, TOOL_MAST_SID) VALUES ('TG-MASKS', 'T-MASK01'), ('TG-MASKS', 'T-MASK02');
INSERT INTO MES_CMS_TYPE (CMS_TYPE_SID, TYPE, STATUS) VALUES ('CT-FOUP', 'FOUP', 'Enable');
INSERT INTO MES_CMS_CAR (CMS_CAR_SID, CARRIERNO, CMS_TYPE_SID, STATUS, STATE, TAG) VALUES
('C-FOUP01', 'FOUP01', 'CT-FOUP', 'Enable', 'PM', 1), ('C-FOUP02', 'FOUP02', 'CT-FOUP', 'Enable', 'IDLE', 1);
INSERT INTO MES_CMS_GROUP (CMS_GROUP_SID, GROUPNAME, STATUS) VALUES ('CG-LINE1', 'LINE1', 'Enable');
INSERT INTO MES_CMS_GROUP_CAR (CMS_GROUP_SID, CMS_CAR_SID) VALUES ('CG-LINE1', 'C-FOUP01'), ('CG-LINE1', 'C-FOUP02');
