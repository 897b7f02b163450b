-- Task centre table, run by DataAccessBase before first use.
CREATE TABLE IF NOT EXISTS TaskCenter (
    Uuid TEXT PRIMARY KEY NOT NULL,
    TaskType INTEGER NOT NULL DEFAULT 0,
    TaskContent TEXT,
    DeviceSn TEXT,
    DeviceName TEXT,
    TaskName TEXT,
    TaskTime TEXT,
    TaskStatus INTEGER NOT NULL DEFAULT 0,
    TaskFailedReason TEXT,
    TaskProgress INTEGER NOT NULL DEFAULT 0,
    BatchId TEXT
);
