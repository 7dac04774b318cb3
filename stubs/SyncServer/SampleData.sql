-- Stand-in for the back-office data behind the sync web service: sample rows for the sync server
-- replacement's store. It runs once, after the device schema (Inspections.sql), when the store is
-- created. Dates are relative to the day the store is made, so due, overdue and pre-arrival
-- windows hold on any day.

-- The schema file brings its own seed rows; the back office has its own site and settings.
DELETE FROM Site;
DELETE FROM Configuration;

INSERT INTO Site (SiteId, Name, selectiveSync) VALUES (1, 'Riverside Campus', 1);

INSERT INTO Configuration (Name, Value) VALUES ('SyncLockDevice', 'false');
INSERT INTO Configuration (Name, Value) VALUES ('CurrencySymbol', '£');
INSERT INTO Configuration (Name, Value) VALUES ('ConditionNotePublishDefault', 'False');
INSERT INTO Configuration (Name, Value) VALUES ('AutoCompleteInterimInspections', 'false');

-- The current academic year: the only row, so both "first row" and "earliest end after today" find it.
INSERT INTO AcademicYear (academicYearId, name, startDate, endDate)
VALUES (1, strftime('%Y', 'now', '-3 months') || '/' || strftime('%Y', 'now', '+9 months'),
        date('now', '-3 months'), date('now', '+9 months'));

-- Two areas; top-level blocks carry the area, sub-blocks carry their parent and area 0.
INSERT INTO Area (areaId, siteId, name) VALUES (1, 1, 'North Campus');
INSERT INTO Area (areaId, siteId, name) VALUES (2, 1, 'South Campus');

INSERT INTO Block (blockId, parentId, areaId, name, Selected) VALUES (1, 0, 1, 'Oak House', 1);
INSERT INTO Block (blockId, parentId, areaId, name, Selected) VALUES (2, 0, 1, 'Elm House', 1);
INSERT INTO Block (blockId, parentId, areaId, name, Selected) VALUES (3, 0, 2, 'Birch Court', 1);
INSERT INTO Block (blockId, parentId, areaId, name, Selected) VALUES (11, 1, 0, 'Oak First Floor', 1);
INSERT INTO Block (blockId, parentId, areaId, name, Selected) VALUES (12, 1, 0, 'Oak Second Floor', 1);
INSERT INTO Block (blockId, parentId, areaId, name, Selected) VALUES (21, 2, 0, 'Elm Ground Floor', 1);
INSERT INTO Block (blockId, parentId, areaId, name, Selected) VALUES (31, 3, 0, 'Birch Flat A', 1);
INSERT INTO Block (blockId, parentId, areaId, name, Selected) VALUES (32, 3, 0, 'Birch Flat B', 1);

INSERT INTO ResidentialRoom (residentialRoomId, name, blockId, SubBlockId, DisplayOrder) VALUES (101, 'Oak 1.01', 1, 11, 1);
INSERT INTO ResidentialRoom (residentialRoomId, name, blockId, SubBlockId, DisplayOrder) VALUES (102, 'Oak 1.02', 1, 11, 2);
INSERT INTO ResidentialRoom (residentialRoomId, name, blockId, SubBlockId, DisplayOrder) VALUES (103, 'Oak 2.01', 1, 12, 3);
INSERT INTO ResidentialRoom (residentialRoomId, name, blockId, SubBlockId, DisplayOrder) VALUES (104, 'Oak 2.02', 1, 12, 4);
INSERT INTO ResidentialRoom (residentialRoomId, name, blockId, SubBlockId, DisplayOrder) VALUES (201, 'Elm G.01', 2, 21, 1);
INSERT INTO ResidentialRoom (residentialRoomId, name, blockId, SubBlockId, DisplayOrder) VALUES (202, 'Elm G.02', 2, 21, 2);
INSERT INTO ResidentialRoom (residentialRoomId, name, blockId, SubBlockId, DisplayOrder) VALUES (301, 'Birch A1', 3, 31, 1);
INSERT INTO ResidentialRoom (residentialRoomId, name, blockId, SubBlockId, DisplayOrder) VALUES (302, 'Birch B1', 3, 32, 2);

-- The first-floor flat of Oak House shares a kitchen and a lounge.
INSERT INTO CommunalRoom (CommunalRoomId, Name) VALUES (1, 'Oak First Floor Kitchen');
INSERT INTO CommunalRoom (CommunalRoomId, Name) VALUES (2, 'Oak First Floor Lounge');
INSERT INTO RoomGroup (roomGroupId) VALUES (1);
INSERT INTO RoomGroupResidentialRoom (roomGroupId, residentialRoomId) VALUES (1, 101);
INSERT INTO RoomGroupResidentialRoom (roomGroupId, residentialRoomId) VALUES (1, 102);
INSERT INTO RoomGroupCommunalRoom (roomGroupId, communalRoomId) VALUES (1, 1);
INSERT INTO RoomGroupCommunalRoom (roomGroupId, communalRoomId) VALUES (1, 2);

-- Students and their allocations; Birch B1 (302) is empty, awaiting arrival.
INSERT INTO Student (KxStudentId, StudentId, forename, surname) VALUES (5001, 'S1001', 'Amelia', 'Hughes');
INSERT INTO Student (KxStudentId, StudentId, forename, surname) VALUES (5002, 'S1002', 'Ben', 'Carter');
INSERT INTO Student (KxStudentId, StudentId, forename, surname) VALUES (5003, 'S1003', 'Chloe', 'Davies');
INSERT INTO Student (KxStudentId, StudentId, forename, surname) VALUES (5004, 'S1004', 'Daniel', 'Evans');
INSERT INTO Student (KxStudentId, StudentId, forename, surname) VALUES (5005, 'S1005', 'Emily', 'Foster');
INSERT INTO Student (KxStudentId, StudentId, forename, surname) VALUES (5006, 'S1006', 'Farid', 'Green');
INSERT INTO Student (KxStudentId, StudentId, forename, surname) VALUES (5007, 'S1007', 'Grace', 'Hall');

INSERT INTO Application (allocationId, residentialRoomId, KxStudentId, CheckedOutDate) VALUES (1001, 101, 5001, NULL);
INSERT INTO Application (allocationId, residentialRoomId, KxStudentId, CheckedOutDate) VALUES (1002, 102, 5002, NULL);
INSERT INTO Application (allocationId, residentialRoomId, KxStudentId, CheckedOutDate) VALUES (1003, 103, 5003, NULL);
INSERT INTO Application (allocationId, residentialRoomId, KxStudentId, CheckedOutDate) VALUES (1004, 104, 5004, NULL);
INSERT INTO Application (allocationId, residentialRoomId, KxStudentId, CheckedOutDate) VALUES (1005, 201, 5005, NULL);
INSERT INTO Application (allocationId, residentialRoomId, KxStudentId, CheckedOutDate) VALUES (1006, 202, 5006, NULL);
INSERT INTO Application (allocationId, residentialRoomId, KxStudentId, CheckedOutDate) VALUES (1007, 301, 5007, NULL);

INSERT INTO User (userId, userName, name, userIdentifier) VALUES (1, 'jsmith', 'Jane Smith', '3f2504e0-4f89-41d3-9a0c-0305e82c3301');
INSERT INTO User (userId, userName, name, userIdentifier) VALUES (2, 'tbrown', 'Tom Brown', '7c9e6679-7425-40de-944b-e07fc1f90ae7');
INSERT INTO User (userId, userName, name, userIdentifier) VALUES (3, 'akhan', 'Aisha Khan', 'a8098c1a-f86e-41da-bd2f-8a1b2d4c1e55');

-- Inspection types: 3 = ad hoc, 4 = pre-arrival (room only).
INSERT INTO InspectionType (inspectionTypeId, name) VALUES (1, 'Interim');
INSERT INTO InspectionType (inspectionTypeId, name) VALUES (2, 'Departure');
INSERT INTO InspectionType (inspectionTypeId, name) VALUES (3, 'Ad Hoc');
INSERT INTO InspectionType (inspectionTypeId, name) VALUES (4, 'Pre-Arrival');

-- 1 is running (due), 2 has ended (overdue), 3 is the ad hoc inspection, 4 the pre-arrival
-- check (open today), 5 an earlier interim already done.
INSERT INTO Inspection (inspectionId, name, startDate, endDate, inspectionTypeId, academicYearId)
VALUES (1, 'Winter Interim', datetime('now', 'start of day', '-7 days'), datetime('now', 'start of day', '+21 days', '-1 second'), 1, 1);
INSERT INTO Inspection (inspectionId, name, startDate, endDate, inspectionTypeId, academicYearId)
VALUES (2, 'Fire Safety Check', datetime('now', 'start of day', '-30 days'), datetime('now', 'start of day', '-3 days', '-1 second'), 1, 1);
INSERT INTO Inspection (inspectionId, name, startDate, endDate, inspectionTypeId, academicYearId)
VALUES (3, 'Ad Hoc Inspection', datetime('now', '-3 months', 'start of day'), datetime('now', '+9 months', 'start of day', '-1 second'), 3, 1);
INSERT INTO Inspection (inspectionId, name, startDate, endDate, inspectionTypeId, academicYearId)
VALUES (4, 'Pre-Arrival Check', datetime('now', 'start of day', '-14 days'), datetime('now', 'start of day', '+30 days', '-1 second'), 4, 1);
INSERT INTO Inspection (inspectionId, name, startDate, endDate, inspectionTypeId, academicYearId)
VALUES (5, 'Welcome Week Check', datetime('now', 'start of day', '-80 days'), datetime('now', 'start of day', '-60 days', '-1 second'), 1, 1);

-- To-dos: the running interim for every allocation, the ended safety check for Elm and Birch.
-- Not started = StartDate 1899-12-30 and an empty Guid (16 zero bytes) as ReviewId.
INSERT INTO InspectionsToDo (InspectionId, InspectionTypeId, AllocationId, ResidentialRoomId, AcademicYearId, RoomName, DisplayOrder,
                             BlockId, BlockName, SubBlockId, StudentName, KxStudentId, StudentId, InspectionName, OperationalNotes,
                             SummaryNotes, StartDate, TenantPresent, IsAdhoc, IsOpen, IsCompleted, IsOverDue, ReviewId)
SELECT i.inspectionId, i.inspectionTypeId, a.allocationId, r.residentialRoomId, i.academicYearId, r.name, r.DisplayOrder,
       b.blockId, b.name, r.SubBlockId, s.forename || ' ' || s.surname, s.KxStudentId, s.StudentId, i.name, '',
       '', '1899-12-30 00:00:00', 0, 0, 0, 0, CASE WHEN i.endDate < datetime('now') THEN 1 ELSE 0 END, X'00000000000000000000000000000000'
FROM Inspection i
JOIN Application a
JOIN ResidentialRoom r ON r.residentialRoomId = a.residentialRoomId
JOIN Block b ON b.blockId = r.blockId
JOIN Student s ON s.KxStudentId = a.KxStudentId
WHERE i.inspectionId = 1 OR (i.inspectionId = 2 AND r.blockId IN (2, 3));

-- Amelia's interim was started on another device yesterday and is still open. Like the app, a review
-- of an allocation carries room -1; a pre-arrival review carries allocation -1 and the room.
INSERT INTO Review (reviewId, startDate, inspectionId, allocationId, residentialRoomId, academicYearId, inspectedByUserId,
                    isCompleted, isOpen, isAdHoc, tennantPresent, isSynced, isDeleted, operationalNotes, summaryNotes, pendingNotes, completedDate, signatureData)
VALUES ('b1a7c3d2-0001-4e5f-8a9b-000000000001', datetime('now', '-1 day'), 1, 1001, -1, 1, 1,
        0, 1, 0, 0, 1, 0, '', '', '', NULL, NULL);
UPDATE InspectionsToDo SET IsOpen = 1, ReviewId = 'b1a7c3d2-0001-4e5f-8a9b-000000000001', StartDate = datetime('now', '-1 day')
WHERE InspectionId = 1 AND AllocationId = 1001;

-- Ben's welcome week check is done, with an outstanding repair and its charge.
INSERT INTO Review (reviewId, startDate, inspectionId, allocationId, residentialRoomId, academicYearId, inspectedByUserId,
                    isCompleted, isOpen, isAdHoc, tennantPresent, isSynced, isDeleted, operationalNotes, summaryNotes, pendingNotes, completedDate, signatureData)
VALUES ('b1a7c3d2-0002-4e5f-8a9b-000000000002', datetime('now', '-65 days'), 5, 1002, -1, 1, 2,
        1, 0, 0, 0, 1, 0, 'Desk drawer runner broken.', 'Room in good order apart from the desk.', '', datetime('now', '-65 days', '+1 hour'), NULL);

-- Birch B1 had its pre-arrival check five days ago.
INSERT INTO Review (reviewId, startDate, inspectionId, allocationId, residentialRoomId, academicYearId, inspectedByUserId,
                    isCompleted, isOpen, isAdHoc, tennantPresent, isSynced, isDeleted, operationalNotes, summaryNotes, pendingNotes, completedDate, signatureData)
VALUES ('b1a7c3d2-0003-4e5f-8a9b-000000000003', datetime('now', '-5 days'), 4, -1, 302, 1, 3,
        1, 0, 0, 0, 1, 0, '', 'Ready for arrival.', '', datetime('now', '-5 days', '+30 minutes'), NULL);

-- Conditions and the inventory.
INSERT INTO Condition (conditionId, name) VALUES (1, 'Unspecified');
INSERT INTO Condition (conditionId, name) VALUES (2, 'New');
INSERT INTO Condition (conditionId, name) VALUES (3, 'Good');
INSERT INTO Condition (conditionId, name) VALUES (4, 'Poor');
INSERT INTO Condition (conditionId, name) VALUES (5, 'Replace');

INSERT INTO InventoryItem (inventoryItemId, name, description) VALUES (1, 'Bed', 'Single bed frame');
INSERT INTO InventoryItem (inventoryItemId, name, description) VALUES (2, 'Mattress', 'Single mattress with protector');
INSERT INTO InventoryItem (inventoryItemId, name, description) VALUES (3, 'Desk', 'Study desk with drawer');
INSERT INTO InventoryItem (inventoryItemId, name, description) VALUES (4, 'Desk Chair', 'Swivel chair');
INSERT INTO InventoryItem (inventoryItemId, name, description) VALUES (5, 'Wardrobe', 'Double wardrobe');
INSERT INTO InventoryItem (inventoryItemId, name, description) VALUES (6, 'Curtains', 'Blackout curtains');
INSERT INTO InventoryItem (inventoryItemId, name, description) VALUES (7, 'Fridge Freezer', 'Shared fridge freezer');
INSERT INTO InventoryItem (inventoryItemId, name, description) VALUES (8, 'Oven', 'Electric oven and hob');
INSERT INTO InventoryItem (inventoryItemId, name, description) VALUES (9, 'Sofa', 'Three-seater sofa');
INSERT INTO InventoryItem (inventoryItemId, name, description) VALUES (10, 'Table', 'Dining table');

INSERT INTO InventoryTemplate (inventoryTemplateId) VALUES (1);  -- bedroom
INSERT INTO InventoryTemplate (inventoryTemplateId) VALUES (2);  -- kitchen
INSERT INTO InventoryTemplate (inventoryTemplateId) VALUES (3);  -- lounge

INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (1, 1, 1, 1, 1);
INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (2, 1, 2, 2, 1);
INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (3, 1, 3, 3, 1);
INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (4, 1, 4, 4, 1);
INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (5, 1, 5, 5, 1);
INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (6, 1, 6, 6, 1);
INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (7, 2, 7, 1, 1);
INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (8, 2, 8, 2, 1);
INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (9, 2, 10, 3, 1);
INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (10, 3, 9, 1, 1);
INSERT INTO InventoryTemplateItem (inventoryTemplateItemId, inventoryTemplateId, inventoryItemId, sequenceNumber, NumberInRoom) VALUES (11, 3, 10, 2, 1);

INSERT INTO InventoryTemplateResidentialRoom (inventoryTemplateId, residentialRoomId) SELECT 1, residentialRoomId FROM ResidentialRoom;
INSERT INTO InventoryTemplateCommunalRoom (inventoryTemplateId, communalRoomId) VALUES (2, 1);
INSERT INTO InventoryTemplateCommunalRoom (inventoryTemplateId, communalRoomId) VALUES (3, 2);

-- Elm G.01 has an extra dining table.
INSERT INTO RoomInventoryItemException (InventoryItemId, ResidentialRoomId, CommunalRoomId, ExceptionType, NumberInRoom) VALUES (10, 201, NULL, 'Included', 1);

-- Current conditions: everything good, except Ben's desk (poor since his check) and the worn sofa.
INSERT INTO InventoryItemCondition (inventoryItemId, residentialRoomId, communalRoomId, conditionId, dateLastModified, isSynced, ConditionNote)
SELECT iti.inventoryItemId, itr.residentialRoomId, NULL, 3, datetime('now', '-90 days'), 1, ''
FROM InventoryTemplateResidentialRoom itr JOIN InventoryTemplateItem iti ON iti.inventoryTemplateId = itr.inventoryTemplateId;
INSERT INTO InventoryItemCondition (inventoryItemId, residentialRoomId, communalRoomId, conditionId, dateLastModified, isSynced, ConditionNote)
SELECT iti.inventoryItemId, NULL, itc.communalRoomId, 3, datetime('now', '-90 days'), 1, ''
FROM InventoryTemplateCommunalRoom itc JOIN InventoryTemplateItem iti ON iti.inventoryTemplateId = itc.inventoryTemplateId;
UPDATE InventoryItemCondition SET conditionId = 4, dateLastModified = datetime('now', '-65 days'), ConditionNote = 'Drawer runner broken'
WHERE residentialRoomId = 102 AND inventoryItemId = 3;
UPDATE InventoryItemCondition SET conditionId = 4, ConditionNote = 'Cushions worn'
WHERE communalRoomId = 2 AND inventoryItemId = 9;
INSERT INTO InventoryItemConditionHistory (residentialRoomId, communalRoomId, inventoryItemId, oldConditionId, newConditionId, reviewId, isSynced)
VALUES (102, NULL, 3, 3, 4, 'b1a7c3d2-0002-4e5f-8a9b-000000000002', 1);

-- Actions and guide charges: id = item * 10 + action.
INSERT INTO Action (actionId, name) VALUES (1, 'Clean');
INSERT INTO Action (actionId, name) VALUES (2, 'Repair');
INSERT INTO Action (actionId, name) VALUES (3, 'Replace');
INSERT INTO ActionInventoryItem (inventoryItemActionId, actionId, inventoryItemId, defaultMinCharge, defaultMaxCharge, IsCustomAction)
SELECT i.inventoryItemId * 10 + a.actionId, a.actionId, i.inventoryItemId,
       CASE a.actionId WHEN 1 THEN 10.00 WHEN 2 THEN 20.00 ELSE 50.00 END,
       CASE a.actionId WHEN 1 THEN 25.00 WHEN 2 THEN 60.00 ELSE 250.00 END,
       NULL
FROM InventoryItem i JOIN Action a;

-- The outstanding desk repair from Ben's check.
INSERT INTO Task (taskId, reviewId, inventoryItemActionId, taskInventoryItemId, name, description, createBackOfficeTask, isSynced, completedDate, outStandingTask)
VALUES ('c2b8d4e3-0001-4f60-9bac-000000000001', 'b1a7c3d2-0002-4e5f-8a9b-000000000002', 32, 3, 'Repair', 'Replace the drawer runner', 1, 1, NULL, 1);
INSERT INTO ResidentialRoomTask (residentialRoomId, taskId) VALUES (102, 'c2b8d4e3-0001-4f60-9bac-000000000001');
INSERT INTO Charge (chargeId, taskId, reviewId, name, description, amount, Quantity, actualAmount, isSynced)
VALUES ('d3c9e5f4-0001-4a71-8cbd-000000000001', 'c2b8d4e3-0001-4f60-9bac-000000000001', 'b1a7c3d2-0002-4e5f-8a9b-000000000002',
        'Repair', 'Desk drawer runner', 25.00, 1, 0, 1);

-- Farid's ad hoc inspection was started on another device two days ago and is still open: the
-- curtains are marked poor and a room-level custom charge is added for a missing smoke alarm cover.
INSERT INTO Review (reviewId, startDate, inspectionId, allocationId, residentialRoomId, academicYearId, inspectedByUserId,
                    isCompleted, isOpen, isAdHoc, tennantPresent, isSynced, isDeleted, operationalNotes, summaryNotes, pendingNotes, completedDate, signatureData)
VALUES ('b1a7c3d2-0004-4e5f-8a9b-000000000004', datetime('now', '-2 days'), 3, 1006, -1, 1, 1,
        0, 1, 1, 0, 1, 0, 'Reported by the student.', '', '', NULL, NULL);
INSERT INTO InventoryItemConditionHistory (residentialRoomId, communalRoomId, inventoryItemId, oldConditionId, newConditionId, reviewId, isSynced)
VALUES (202, NULL, 6, 3, 4, 'b1a7c3d2-0004-4e5f-8a9b-000000000004', 1);
INSERT INTO Action (actionId, name) VALUES (4, 'Smoke alarm cover');
INSERT INTO ActionInventoryItem (inventoryItemActionId, actionId, inventoryItemId, defaultMinCharge, defaultMaxCharge, IsCustomAction)
VALUES (3104, 4, 0, 0, 0, '1');
INSERT INTO Task (taskId, reviewId, inventoryItemActionId, taskInventoryItemId, name, description, createBackOfficeTask, isSynced, completedDate, outStandingTask)
VALUES ('c2b8d4e3-0002-4f60-9bac-000000000002', 'b1a7c3d2-0004-4e5f-8a9b-000000000004', 3104, 0, 'Smoke alarm cover', 'Cover missing', 1, 1, NULL, 0);
INSERT INTO ResidentialRoomTask (residentialRoomId, taskId) VALUES (202, 'c2b8d4e3-0002-4f60-9bac-000000000002');
INSERT INTO Charge (chargeId, taskId, reviewId, name, description, amount, Quantity, actualAmount, isSynced)
VALUES ('d3c9e5f4-0002-4a71-8cbd-000000000002', 'c2b8d4e3-0002-4f60-9bac-000000000002', 'b1a7c3d2-0004-4e5f-8a9b-000000000004',
        'Smoke alarm cover', 'Cover missing', 15.00, 1, 0, 1);

INSERT INTO StudentComment (InventoryItemId, ResidentialRoomId, CommunalRoomId, Comment, CommentDateTime, CreatedByUserID, CreatedByKxStudentID, CommentBy)
VALUES (6, 103, 0, 'One curtain hook was missing when I moved in.', datetime('now', '-80 days'), 0, 5003, 'Chloe Davies');
-- Comments on the Oak first floor kitchen: one on the fridge freezer, one on the room itself.
INSERT INTO StudentComment (InventoryItemId, ResidentialRoomId, CommunalRoomId, Comment, CommentDateTime, CreatedByUserID, CreatedByKxStudentID, CommentBy)
VALUES (7, 0, 1, 'The freezer door does not close properly.', datetime('now', '-30 days'), 0, 5001, 'Amelia Hughes');
INSERT INTO StudentComment (InventoryItemId, ResidentialRoomId, CommunalRoomId, Comment, CommentDateTime, CreatedByUserID, CreatedByKxStudentID, CommentBy)
VALUES (0, 0, 1, 'The extractor fan is very loud.', datetime('now', '-20 days'), 0, 5002, 'Ben Carter');
-- The note on Ben's desk from his welcome week check.
INSERT INTO InventoryItemConditionNote (ConditionNoteId, InventoryItemId, ResidentialRoomId, CommunalRoomId, Note, Published, CreationDate, CreationUser, ReviewId, IsSynced, IsDeleted, Archived)
VALUES ('e4d0f6a5-0001-4b82-9dce-000000000001', 3, 102, 0, 'Drawer runner broken', 1, datetime('now', '-65 days'), 2, 'b1a7c3d2-0002-4e5f-8a9b-000000000002', 1, 0, 0);

INSERT INTO Message (messageId, activationDate, expirationDate, title, text, deleted)
VALUES (1, date('now'), date('now', '+7 days'), 'Winter interim inspections',
        'Winter interim inspections run until ' || date('now', '+20 days') || '. Please finish the overdue fire safety checks first.', 0);
