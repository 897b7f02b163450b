-- Program tables, run by DataAccessBase before first use; only what is missing is created.
-- TotalDuration and JTProgramId start at -1, which marks a row for the backfill.
CREATE TABLE IF NOT EXISTS Playlist (
    Uuid TEXT PRIMARY KEY NOT NULL,
    Name TEXT,
    PickPolicy TEXT,
    Width INTEGER NOT NULL DEFAULT 0,
    Height INTEGER NOT NULL DEFAULT 0,
    Thumbpath TEXT,
    "Desc" TEXT,
    RisplayScreen TEXT,
    Series TEXT,
    Equipment TEXT,
    ProgramType INTEGER NOT NULL DEFAULT 0,
    TotalDuration INTEGER NOT NULL DEFAULT -1,
    JTProgramId INTEGER NOT NULL DEFAULT -1,
    UpdateTime TEXT,
    CreatedTime TEXT,
    PlaylistJson TEXT
);

CREATE TABLE IF NOT EXISTS Schedule (
    Uuid TEXT PRIMARY KEY NOT NULL,
    Name TEXT,
    Width INTEGER NOT NULL DEFAULT 0,
    Height INTEGER NOT NULL DEFAULT 0,
    FileSize INTEGER NOT NULL DEFAULT 0,
    UpdateTime TEXT,
    CreatedTime TEXT
);

CREATE TABLE IF NOT EXISTS Schedule2Playlist (
    Uuid TEXT PRIMARY KEY NOT NULL,
    ScheduleUuid TEXT,
    PlaylistUuid TEXT,
    ConstraintName TEXT,
    StartDate TEXT,
    EndDate TEXT,
    StartTime TEXT,
    EndTime TEXT,
    RepeatDays TEXT
);
