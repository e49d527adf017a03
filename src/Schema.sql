-- The calendar module's tables on PostgreSQL. Names are unquoted, so PostgreSQL folds them to lower
-- case; enums are stored by name, flags as 0/1 integers. Safe to run again on a loaded database.

CREATE TABLE IF NOT EXISTS Calendar (
    Id uuid PRIMARY KEY,
    OwnerId uuid NOT NULL,
    Subject text,
    StartTime timestamp NOT NULL,
    EndTime timestamp NOT NULL,
    RecurrenceId uuid NOT NULL,
    RecurrenceType text NOT NULL,
    OriginalDate timestamp NOT NULL,
    CommentId uuid NOT NULL,
    IsPrivate integer NOT NULL,
    MeetingStatus text NOT NULL,
    VisualStatusId integer NOT NULL,
    Uid text,
    CreatedOn timestamp NOT NULL,
    ModifiedOn timestamp NOT NULL,
    Timestamp timestamp NOT NULL DEFAULT now(),
    RequireIndex integer NOT NULL DEFAULT 0,
    Index_Field text,
    IsRemoved integer NOT NULL
);

CREATE TABLE IF NOT EXISTS Recurrence (
    Id uuid PRIMARY KEY,
    StartTime timestamp NOT NULL,
    EndTime timestamp NOT NULL,
    Range text NOT NULL,
    IsRemoved integer NOT NULL
);

CREATE TABLE IF NOT EXISTS Reminder (
    Id uuid PRIMARY KEY,
    CalendarId uuid NOT NULL,
    TimeBeforeStart integer NOT NULL,
    IsRemoved integer NOT NULL
);

CREATE TABLE IF NOT EXISTS ItemNew (
    Id uuid PRIMARY KEY,
    ItemId uuid NOT NULL,
    ItemType text NOT NULL,
    UserId uuid NOT NULL,
    Direction text NOT NULL,
    IsKnown integer NOT NULL,
    IsRead integer NOT NULL,
    Timestamp timestamp NOT NULL,
    Version integer NOT NULL,
    IsRemoved integer NOT NULL
);

CREATE TABLE IF NOT EXISTS ItemRelation (
    Id uuid PRIMARY KEY,
    LeftType text NOT NULL,
    LeftId uuid NOT NULL,
    RightType text NOT NULL,
    RightId uuid NOT NULL,
    IsRemoved integer NOT NULL
);

CREATE TABLE IF NOT EXISTS SharedCalendar (
    Id uuid PRIMARY KEY,
    OwnerId uuid NOT NULL,
    SubscriberUserId uuid NOT NULL,
    IsRemoved integer NOT NULL
);

CREATE TABLE IF NOT EXISTS BinaryFile (
    Id uuid PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS EntityRelation (
    Id uuid PRIMARY KEY,
    Type text NOT NULL,
    LeftType text NOT NULL,
    LeftId uuid NOT NULL,
    RightType text NOT NULL,
    RightId uuid NOT NULL,
    IsRemoved integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Contact (
    Id uuid PRIMARY KEY,
    OwnerId uuid NOT NULL,
    IsRemoved integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS SharedEntity (
    Id uuid PRIMARY KEY,
    EntityType text NOT NULL,
    EntityId uuid NOT NULL,
    UserId uuid NOT NULL,
    IsRemoved integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS OpportunityToCalendar (
    Id uuid PRIMARY KEY,
    OpportunityId uuid NOT NULL,
    CalendarId uuid NOT NULL
);

CREATE TABLE IF NOT EXISTS NoteToCalendar (
    Id uuid PRIMARY KEY,
    NoteId uuid NOT NULL,
    CalendarId uuid NOT NULL
);

CREATE TABLE IF NOT EXISTS TaskToCalendar (
    Id uuid PRIMARY KEY,
    TaskId uuid NOT NULL,
    CalendarId uuid NOT NULL
);

CREATE TABLE IF NOT EXISTS PhoneToCalendar (
    Id uuid PRIMARY KEY,
    PhoneId uuid NOT NULL,
    CalendarId uuid NOT NULL
);
