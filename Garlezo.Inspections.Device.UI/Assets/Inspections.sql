-- Seed of Inspections.s3db, the main database that Main.OnCreate copies on a first start.
-- The build makes Inspections.s3db from this file with sqlite3; everything else arrives with the first sync.
CREATE TABLE AcademicYear (
    academicYearId INTEGER PRIMARY KEY,
    name           TEXT,
    startDate      DATETIME,
    endDate        DATETIME
);

CREATE TABLE Action (
    actionId INTEGER PRIMARY KEY,   -- INSERT uses max(actionId)+1; on an empty table the rowid alias fills in the NULL
    name     TEXT
);

CREATE TABLE ActionInventoryItem (
    inventoryItemActionId INTEGER PRIMARY KEY,
    actionId              INTEGER,  -- -> Action.actionId
    inventoryItemId       INTEGER,  -- -> InventoryItem.inventoryItemId
    defaultMinCharge      NUMERIC,
    defaultMaxCharge      NUMERIC,
    IsCustomAction        INTEGER   -- NULL = built in, '1' = custom action created on the device
);

CREATE TABLE AllocationInspection (
    AllocationId INTEGER,
    InspectionId INTEGER
);

CREATE TABLE Application (
    allocationId      INTEGER PRIMARY KEY,
    residentialRoomId INTEGER,      -- -> ResidentialRoom
    KxStudentId       INTEGER,      -- -> Student
    CheckedOutDate    DATETIME
);

CREATE TABLE Area (
    areaId INTEGER PRIMARY KEY,
    siteId INTEGER,                 -- -> Site
    name   TEXT
);

CREATE TABLE Block (
    blockId  INTEGER PRIMARY KEY,
    parentId INTEGER,               -- 0 = top-level block
    areaId   INTEGER,               -- -> Area (0 on child blocks)
    name     TEXT,
    Selected INTEGER                -- filtered with = 1
);

CREATE TABLE Charge (
    chargeId     TEXT PRIMARY KEY,  -- Guid text
    taskId       TEXT,              -- -> Task.taskId
    reviewId     TEXT,              -- -> Review.reviewId
    name         TEXT,
    description  TEXT,
    amount       NUMERIC,
    Quantity     INTEGER,
    actualAmount NUMERIC,
    isSynced     BOOLEAN
);

CREATE TABLE CommunalRoom (
    CommunalRoomId INTEGER PRIMARY KEY,
    Name           TEXT
);

CREATE TABLE CommunalRoomTask (
    communalRoomId INTEGER,
    taskId         TEXT
);

CREATE TABLE Condition (
    conditionId INTEGER PRIMARY KEY,  -- 1 Unspecified, 2 New, 3 Good, 4 Poor, 5 Replace
    name        TEXT
);

CREATE TABLE Configuration (
    Name  TEXT,                     -- not UNIQUE: InsertConfigurationValue("DeviceName") runs after every sync
    Value TEXT
);

CREATE TABLE Errors (
    errorMessage TEXT
);

CREATE TABLE Inspection (
    inspectionId     INTEGER PRIMARY KEY,
    name             TEXT,
    startDate        DATETIME,
    endDate          DATETIME,
    inspectionTypeId INTEGER,       -- -> InspectionType
    academicYearId   INTEGER        -- -> AcademicYear
);

CREATE TABLE InspectionType (
    inspectionTypeId INTEGER PRIMARY KEY,  -- code uses 1, 2, 3 (ad hoc), 4 (pre-arrival)
    name             TEXT
);

CREATE TABLE InspectionsToDo (
    InspectionId      INTEGER,
    InspectionTypeId  INTEGER,
    AllocationId      INTEGER,
    ResidentialRoomId INTEGER,
    AcademicYearId    INTEGER,
    RoomName          TEXT,
    DisplayOrder      INTEGER,
    BlockId           INTEGER,
    BlockName         TEXT,
    SubBlockId        INTEGER,
    StudentName       TEXT,
    KxStudentId       INTEGER,
    StudentId         TEXT,
    InspectionName    TEXT,
    OperationalNotes  TEXT,
    SummaryNotes      TEXT,
    StartDate         DATETIME,
    TenantPresent     BOOLEAN,
    IsAdhoc           BOOLEAN,
    IsOpen            BOOLEAN,
    IsCompleted       BOOLEAN,
    IsOverDue         INTEGER,      -- RoomFactory tests ToString() == "1", so it must not be BOOLEAN
    ReviewId          UNIQUEIDENTIFIER  -- ClearReview writes a raw Guid (16-byte BLOB); see schema.md
);

CREATE TABLE InventoryItem (
    inventoryItemId INTEGER PRIMARY KEY,
    name            TEXT,
    description     TEXT
);

CREATE TABLE InventoryItemCondition (
    inventoryItemId   INTEGER,
    residentialRoomId INTEGER,      -- one of the two room ids is set
    communalRoomId    INTEGER,
    conditionId       INTEGER,      -- -> Condition
    dateLastModified  DATETIME,
    isSynced          BOOLEAN,
    ConditionNote     TEXT
);

CREATE TABLE InventoryItemConditionHistory (
    residentialRoomId INTEGER,
    communalRoomId    INTEGER,
    inventoryItemId   INTEGER,
    oldConditionId    INTEGER,      -- -> Condition
    newConditionId    INTEGER,      -- -> Condition
    reviewId          TEXT,         -- -> Review
    isSynced          BOOLEAN
);

CREATE TABLE InventoryItemConditionNote (
    ConditionNoteId   TEXT PRIMARY KEY,
    InventoryItemId   INTEGER,
    ResidentialRoomId INTEGER,
    CommunalRoomId    INTEGER,
    Note              TEXT,
    Published         BOOLEAN,
    CreationDate      DATETIME DEFAULT CURRENT_TIMESTAMP,  -- read, never written by the app
    CreationUser      INTEGER,
    ReviewId          TEXT,
    IsSynced          BOOLEAN,
    IsDeleted         BOOLEAN DEFAULT 0,                   -- read with = 0; INSERT does not set it
    Archived          BOOLEAN
);

CREATE TABLE InventoryTemplate (
    inventoryTemplateId INTEGER PRIMARY KEY   -- only DROPped by the code; no column is referenced
);

CREATE TABLE InventoryTemplateCommunalRoom (
    inventoryTemplateId INTEGER,
    communalRoomId      INTEGER
);

CREATE TABLE InventoryTemplateItem (
    inventoryTemplateItemId INTEGER PRIMARY KEY,
    inventoryTemplateId     INTEGER,
    inventoryItemId         INTEGER,
    sequenceNumber          INTEGER,
    NumberInRoom            INTEGER
);

CREATE TABLE InventoryTemplateResidentialRoom (
    inventoryTemplateId INTEGER,
    residentialRoomId   INTEGER
);

CREATE TABLE Message (
    messageId      INTEGER PRIMARY KEY,
    activationDate DATETIME,        -- compared as text with 'yyyy-MM-dd'
    expirationDate DATETIME,
    title          TEXT,
    text           TEXT,
    deleted        BOOLEAN          -- Convert.ToBoolean(ToString()) needs "True"/"False"
);

CREATE TABLE ResidentialRoom (
    residentialRoomId INTEGER PRIMARY KEY,
    name              TEXT,
    blockId           INTEGER,      -- -> Block
    SubBlockId        INTEGER,      -- -> Block
    DisplayOrder      INTEGER
);

CREATE TABLE ResidentialRoomTask (
    residentialRoomId INTEGER,
    taskId            TEXT
);

CREATE TABLE Review (
    reviewId          TEXT PRIMARY KEY,
    startDate         DATETIME,
    inspectionId      INTEGER,      -- -> Inspection
    allocationId      INTEGER,      -- -> Application
    residentialRoomId INTEGER,      -- -> ResidentialRoom
    academicYearId    INTEGER,      -- -> AcademicYear
    inspectedByUserId INTEGER,      -- -> User.userId
    isCompleted       BOOLEAN,
    isOpen            BOOLEAN,
    isAdHoc           BOOLEAN,
    tennantPresent    BOOLEAN,      -- spelled with two n's everywhere in the SQL
    isSynced          BOOLEAN,
    isDeleted         BOOLEAN,
    operationalNotes  TEXT,
    summaryNotes      TEXT,
    pendingNotes      TEXT,
    completedDate     DATETIME,
    signatureData     TEXT
);

CREATE TABLE RoomGroup (
    roomGroupId INTEGER PRIMARY KEY
);

CREATE TABLE RoomGroupCommunalRoom (
    roomGroupId    INTEGER,
    communalRoomId INTEGER
);

CREATE TABLE RoomGroupResidentialRoom (
    roomGroupId       INTEGER,
    residentialRoomId INTEGER
);

CREATE TABLE RoomInventoryItemException (
    InventoryItemId   INTEGER,
    ResidentialRoomId INTEGER,
    CommunalRoomId    INTEGER,
    ExceptionType     TEXT,         -- 'Included' | 'Excluded'
    NumberInRoom      INTEGER
);

CREATE TABLE Site (
    SiteId        INTEGER PRIMARY KEY,
    Name          TEXT,
    selectiveSync BOOLEAN
);

CREATE TABLE Student (
    KxStudentId INTEGER PRIMARY KEY,
    StudentId   TEXT,
    forename    TEXT,
    surname     TEXT
);

CREATE TABLE StudentComment (
    InventoryItemId      INTEGER,
    ResidentialRoomId    INTEGER,   -- the factory converts every id without a NULL check: store 0, not NULL
    CommunalRoomId       INTEGER,
    Comment              TEXT,
    CommentDateTime      DATETIME,
    CreatedByUserID      INTEGER,
    CreatedByKxStudentID INTEGER,
    CommentBy            TEXT
);

CREATE TABLE Task (
    taskId                TEXT PRIMARY KEY,
    reviewId              TEXT,     -- -> Review
    inventoryItemActionId INTEGER,  -- -> ActionInventoryItem; NULL/0/-1 = no action
    taskInventoryItemId   INTEGER,  -- -> InventoryItem
    name                  TEXT,
    description           TEXT,
    createBackOfficeTask  BOOLEAN,
    isSynced              BOOLEAN,
    completedDate         DATETIME,
    outStandingTask       BOOLEAN
);

CREATE TABLE User (
    userId         INTEGER PRIMARY KEY,
    userName       TEXT,
    name           TEXT,
    userIdentifier TEXT             -- Guid text, must not be NULL
);

-- A first start needs the site (not selective, so the first sync is a full one) and the
-- configuration keys the app reads.
INSERT INTO Site (SiteId, Name, selectiveSync) VALUES (1, 'Site', 0);
INSERT INTO Configuration (Name, Value) VALUES ('SyncLockDevice', 'false');
INSERT INTO Configuration (Name, Value) VALUES ('CurrencySymbol', '£');
INSERT INTO Configuration (Name, Value) VALUES ('ConditionNotePublishDefault', 'False');
INSERT INTO Configuration (Name, Value) VALUES ('AutoCompleteInterimInspections', 'false');
