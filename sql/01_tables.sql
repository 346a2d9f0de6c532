-- World manager database: tables. Safe to load more than once.

CREATE TABLE IF NOT EXISTS accounts
(
    nAccountNo serial PRIMARY KEY,
    sUserID varchar(256) UNIQUE NOT NULL
);

-- dPromiseDate: last mentor register or leave (24 hour rule); nPromiseMoney: a master's unpaid
-- share; nFriendPointPending: friend points gained while offline.
CREATE TABLE IF NOT EXISTS characters
(
    nCharNo serial PRIMARY KEY,
    nAccountNo int NOT NULL REFERENCES accounts,
    nSlot int NOT NULL,
    sID varchar(20) UNIQUE NOT NULL,
    nLevel int NOT NULL DEFAULT 1,
    nClass int NOT NULL DEFAULT 0,
    nGender int NOT NULL DEFAULT 0,
    nHair int NOT NULL DEFAULT 0,
    nFace int NOT NULL DEFAULT 0,
    nVoice int NOT NULL DEFAULT 0,
    sMapIndx varchar(12) NOT NULL DEFAULT '',
    nFriendPoint int NOT NULL DEFAULT 0,
    nFriendPointPending int NOT NULL DEFAULT 0,
    nPrisonTime int NOT NULL DEFAULT 0,
    nTutorialState int NOT NULL DEFAULT 0,
    nTutorialStep int NOT NULL DEFAULT 0,
    nGuideView int NOT NULL DEFAULT 0,
    bShortcutSize bytea,
    bWindowPos bytea,
    bKeyMapping bytea,
    bGameOption bytea,
    dLastLogin timestamp NOT NULL DEFAULT localtimestamp,
    dPromiseDate timestamp,
    nPromiseMoney bigint NOT NULL DEFAULT 0,
    UNIQUE (nAccountNo, nSlot)
);

CREATE TABLE IF NOT EXISTS char_shortcuts
(
    nCharNo int NOT NULL REFERENCES characters ON DELETE CASCADE,
    nIndex int NOT NULL,
    nFlag int NOT NULL,
    nInfo int NOT NULL,
    PRIMARY KEY (nCharNo, nIndex)
);

-- One row per direction of a friendship.
CREATE TABLE IF NOT EXISTS friends
(
    nCharNo int NOT NULL REFERENCES characters ON DELETE CASCADE,
    nFriendCharNo int NOT NULL REFERENCES characters ON DELETE CASCADE,
    dAdded timestamp NOT NULL DEFAULT localtimestamp,
    dLastFriendPoint timestamp,
    PRIMARY KEY (nCharNo, nFriendCharNo)
);

CREATE TABLE IF NOT EXISTS guilds
(
    nNo serial PRIMARY KEY,
    sName varchar(16) UNIQUE NOT NULL,
    sPassword varchar(12) NOT NULL DEFAULT '',
    nMaxMembers smallint NOT NULL,
    nMoney bigint NOT NULL DEFAULT 0,
    nType smallint NOT NULL DEFAULT 0,
    nGrade smallint NOT NULL DEFAULT 0,
    nFame int NOT NULL DEFAULT 0,
    nStoneLevel smallint NOT NULL DEFAULT 0,
    nExp bigint NOT NULL DEFAULT 0,
    nToken bigint NOT NULL DEFAULT 0,
    dCreateDate timestamp NOT NULL DEFAULT localtimestamp,
    dWarRequestDate timestamp NOT NULL DEFAULT '1900-01-01',
    dWarStartDate timestamp NOT NULL DEFAULT '1900-01-01',
    dWarEndDate timestamp NOT NULL DEFAULT '1900-01-01',
    nEnemyNo int NOT NULL DEFAULT 0,
    nWarWin int NOT NULL DEFAULT 0,
    nWarLose int NOT NULL DEFAULT 0,
    nWarDraw int NOT NULL DEFAULT 0,
    nDismissStatus smallint NOT NULL DEFAULT 0,
    dDismissDate timestamp NOT NULL DEFAULT '1900-01-01',
    dNoticeDate timestamp NOT NULL DEFAULT '1900-01-01',
    sNoticeAuthor varchar(20) NOT NULL DEFAULT '',
    sNotice varchar NOT NULL DEFAULT '',
    sIntro varchar NOT NULL DEFAULT '',
    nEmblemFile smallint NOT NULL DEFAULT 0,
    nEmblemIcon smallint NOT NULL DEFAULT 0
);

-- nGrade: 0-4 officers, 5 member, 6 training, 7 master.
CREATE TABLE IF NOT EXISTS guild_members
(
    nCharNo int PRIMARY KEY REFERENCES characters ON DELETE CASCADE,
    nNo int NOT NULL REFERENCES guilds ON DELETE CASCADE,
    nGrade smallint NOT NULL,
    dJoinDate timestamp NOT NULL DEFAULT localtimestamp,
    nFlags int NOT NULL DEFAULT 0,
    nExpRatio smallint NOT NULL DEFAULT 0,
    sIntro varchar NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS guild_history
(
    nIndex serial PRIMARY KEY,
    nNo int NOT NULL REFERENCES guilds ON DELETE CASCADE,
    sID varchar(20) NOT NULL,
    nType int NOT NULL,
    dDate timestamp NOT NULL DEFAULT localtimestamp
);

-- Every guild has one academy with the guild's number.
CREATE TABLE IF NOT EXISTS guild_academies
(
    nNo int PRIMARY KEY REFERENCES guilds ON DELETE CASCADE,
    nMasterCharNo int NOT NULL DEFAULT 0,
    nMaxMembers smallint NOT NULL DEFAULT 60,
    nPoints int NOT NULL DEFAULT 0,
    dBuffEndDate timestamp NOT NULL DEFAULT '1900-01-01',
    dNoticeDate timestamp NOT NULL DEFAULT '1900-01-01',
    sNotice varchar NOT NULL DEFAULT '',
    sIntro varchar NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS academy_members
(
    nCharNo int PRIMARY KEY REFERENCES characters ON DELETE CASCADE,
    nNo int NOT NULL REFERENCES guild_academies ON DELETE CASCADE,
    nGrade smallint NOT NULL,
    nJoinLevel smallint NOT NULL,
    dJoinDate timestamp NOT NULL DEFAULT localtimestamp,
    nChatBanTime int NOT NULL DEFAULT 0,
    sIntro varchar NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS academy_history
(
    nIndex serial PRIMARY KEY,
    nNo int NOT NULL REFERENCES guild_academies ON DELETE CASCADE,
    sID varchar(20) NOT NULL,
    nType int NOT NULL,
    dDate timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE IF NOT EXISTS academy_graduates
(
    nNo int NOT NULL REFERENCES guild_academies ON DELETE CASCADE,
    nCharNo int NOT NULL REFERENCES characters ON DELETE CASCADE,
    sID varchar(40) NOT NULL,
    nClass smallint NOT NULL,
    nGraduateLevel int NOT NULL,
    dDate timestamp NOT NULL DEFAULT localtimestamp
);

-- One set of rows per weekly ranking; names are kept as they were that week.
CREATE TABLE IF NOT EXISTS academy_ranking
(
    nWeek int NOT NULL,
    nRank int NOT NULL,
    nNo int NOT NULL,
    sGuildName varchar(16) NOT NULL,
    nMasterCharNo int NOT NULL,
    sMasterName varchar(20) NOT NULL,
    nPoints int NOT NULL,
    dDate timestamp NOT NULL DEFAULT localtimestamp,
    PRIMARY KEY (nWeek, nNo)
);

-- Weekly academy point resets, in UTC like the engine's clock.
CREATE TABLE IF NOT EXISTS academy_resets
(
    nIndex serial PRIMARY KEY,
    dDate timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'UTC')
);

-- Mentor links: apprentice nCharNo, master nUpCharNo.
CREATE TABLE IF NOT EXISTS holy_promise
(
    nCharNo int PRIMARY KEY REFERENCES characters ON DELETE CASCADE,
    nUpCharNo int NOT NULL REFERENCES characters ON DELETE CASCADE,
    dRegister timestamp NOT NULL DEFAULT localtimestamp
);
