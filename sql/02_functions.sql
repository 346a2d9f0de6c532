-- World manager database: one function per stored procedure the server calls.
-- Inputs are positional (the order the C# adds them); integer inputs are bigint because the
-- driver sends C# int/short/byte as int4/int2. Run() outputs are OUT parameters found by name;
-- RunReader() columns are read by ordinal, so their order and types matter, not their names.
-- Columns read with GetByte are smallint.

-- Drop every function first so that a changed signature can be loaded over an old database.
DO $$
DECLARE
    f regprocedure;
BEGIN
    FOR f IN SELECT p.oid FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
        WHERE n.nspname = 'public' AND p.prokind = 'f' AND pg_get_userbyid(p.proowner) = current_user
    LOOP
        EXECUTE format('DROP FUNCTION %s', f);
    END LOOP;
END $$;

-- Friends

CREATE OR REPLACE FUNCTION p_Friend_Set(_nMAXFRIEND bigint, _nCharNo bigint, _nFriendCharNo bigint,
    _nFlags bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    -- 2: the accepting side (nFriendCharNo) is full; 3: the requester is full or they are friends.
    IF (SELECT count(*) FROM friends f WHERE f.nCharNo = _nFriendCharNo) >= _nMAXFRIEND THEN
        nRet := 2;
    ELSIF (SELECT count(*) FROM friends f WHERE f.nCharNo = _nCharNo) >= _nMAXFRIEND
        OR _nCharNo = _nFriendCharNo
        OR (SELECT count(*) FROM characters c WHERE c.nCharNo IN (_nCharNo, _nFriendCharNo)) < 2
        OR EXISTS (SELECT 1 FROM friends f WHERE f.nCharNo = _nCharNo AND f.nFriendCharNo = _nFriendCharNo) THEN
        nRet := 3;
    ELSE
        -- The first daily point is due the day after the friendship starts.
        INSERT INTO friends (nCharNo, nFriendCharNo, dLastFriendPoint)
        VALUES (_nCharNo, _nFriendCharNo, localtimestamp), (_nFriendCharNo, _nCharNo, localtimestamp)
        ON CONFLICT DO NOTHING;
        nRet := 0;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION p_Friend_GetAll(_nCharNo bigint)
RETURNS TABLE (nFriendCharNo int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT f.nFriendCharNo FROM friends f WHERE f.nCharNo = _nCharNo
        ORDER BY f.dAdded, f.nFriendCharNo;
END $$;

-- A point never given reads as 0001-01-01, the C# default(DateTime).
CREATE OR REPLACE FUNCTION p_Friend_Get(_nCharNo bigint, _nFriendNo bigint)
RETURNS TABLE (nCharNo int, nFriendCharNo int, sID varchar, nClass smallint, nLevel int, sMapIndx varchar,
    dLastLogin timestamp, dAdded timestamp, dLastFriendPoint timestamp)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT f.nCharNo, f.nFriendCharNo, c.sID, c.nClass::smallint, c.nLevel, c.sMapIndx,
            c.dLastLogin, f.dAdded, coalesce(f.dLastFriendPoint, '0001-01-01'::timestamp)
        FROM friends f JOIN characters c ON c.nCharNo = f.nFriendCharNo
        WHERE f.nCharNo = _nCharNo AND f.nFriendCharNo = _nFriendNo;
END $$;

-- Returns the points gained while offline and clears them.
CREATE OR REPLACE FUNCTION p_FriendPoint_Get(_nCharNo bigint, OUT nFriendPoint int, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    SELECT c.nFriendPointPending INTO nFriendPoint FROM characters c WHERE c.nCharNo = _nCharNo FOR UPDATE;
    UPDATE characters SET nFriendPointPending = 0 WHERE characters.nCharNo = _nCharNo;
    nFriendPoint := coalesce(nFriendPoint, 0);
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Char_SetFriendPoint(_nCharNo bigint, _nFriendPoint bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE characters SET nFriendPoint = _nFriendPoint WHERE characters.nCharNo = _nCharNo;
    nRet := 0;
END $$;

-- nCharNo (offline) gets points from nFriendCharNo; the giver's last point date is stamped.
CREATE OR REPLACE FUNCTION p_FriendPoint_Inc(_nCharNo bigint, _nFriendCharNo bigint, _nFriendPointInc bigint,
    OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE characters SET nFriendPointPending = characters.nFriendPointPending + _nFriendPointInc
        WHERE characters.nCharNo = _nCharNo;
    UPDATE friends SET dLastFriendPoint = localtimestamp
        WHERE friends.nCharNo = _nFriendCharNo AND friends.nFriendCharNo = _nCharNo;
    nRet := 0;
END $$;

-- nCharNo (online) got a point from nFriendCharNo in memory; only the giver's date is stored.
CREATE OR REPLACE FUNCTION p_Friend_UpdateLastFP(_nCharNo bigint, _nFriendCharNo bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE friends SET dLastFriendPoint = localtimestamp
        WHERE friends.nCharNo = _nFriendCharNo AND friends.nFriendCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Friend_Del(_nCharNo bigint, _nFriendCharNo bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    DELETE FROM friends f WHERE (f.nCharNo = _nCharNo AND f.nFriendCharNo = _nFriendCharNo)
        OR (f.nCharNo = _nFriendCharNo AND f.nFriendCharNo = _nCharNo);
    nRet := 0;
END $$;

-- Guilds

CREATE OR REPLACE FUNCTION p_Guild_GetList()
RETURNS TABLE (nNo int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT g.nNo FROM guilds g ORDER BY g.nNo;
END $$;

CREATE OR REPLACE FUNCTION p_Guild_Get(_nNo bigint)
RETURNS TABLE (sName varchar, sPassword varchar, nMaxMembers smallint, nMoney bigint, nType smallint,
    nGrade smallint, nFame int, nStoneLevel smallint, nExp bigint, dCreateDate timestamp,
    dWarRequestDate timestamp, dWarStartDate timestamp, dWarEndDate timestamp, nEnemyNo int, nWarWin int,
    nWarLose int, nWarDraw int, nDismissStatus smallint, dDismissDate timestamp, dNoticeDate timestamp,
    sNoticeAuthor varchar, sNotice varchar, sIntro varchar, nEmblemFile smallint, nEmblemIcon smallint)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT g.sName, g.sPassword, g.nMaxMembers, g.nMoney, g.nType, g.nGrade, g.nFame,
            g.nStoneLevel, g.nExp, g.dCreateDate, g.dWarRequestDate, g.dWarStartDate, g.dWarEndDate,
            g.nEnemyNo, g.nWarWin, g.nWarLose, g.nWarDraw, g.nDismissStatus, g.dDismissDate, g.dNoticeDate,
            g.sNoticeAuthor, g.sNotice, g.sIntro, g.nEmblemFile, g.nEmblemIcon
        FROM guilds g WHERE g.nNo = _nNo;
END $$;

CREATE OR REPLACE FUNCTION usp_Guild_GetToken(_nNo bigint, OUT nToken bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    SELECT g.nToken INTO nToken FROM guilds g WHERE g.nNo = _nNo;
    nRet := CASE WHEN FOUND THEN 0 ELSE -1 END;
    nToken := coalesce(nToken, 0);
END $$;

CREATE OR REPLACE FUNCTION p_Guild_Member_GetAll(_nNo bigint)
RETURNS TABLE (nCharNo int, dJoinDate timestamp, nGrade smallint, nFlags int, nExpRatio smallint,
    sIntro varchar, sID varchar, nClass smallint, nLevel smallint, sMapIndx varchar, dLastLogin timestamp)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT m.nCharNo, m.dJoinDate, m.nGrade, m.nFlags, m.nExpRatio, m.sIntro, c.sID,
            c.nClass::smallint, c.nLevel::smallint, c.sMapIndx, c.dLastLogin
        FROM guild_members m JOIN characters c ON c.nCharNo = m.nCharNo
        WHERE m.nNo = _nNo ORDER BY m.dJoinDate, m.nCharNo;
END $$;

CREATE OR REPLACE FUNCTION p_GuildHistory_Get(_nNo bigint)
RETURNS TABLE (nIndex int, sID varchar, nType int, dDate timestamp)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT h.nIndex, h.sID, h.nType, h.dDate FROM guild_history h
        WHERE h.nNo = _nNo ORDER BY h.nIndex;
END $$;

CREATE OR REPLACE FUNCTION p_GuildHistory_Add(_nNo bigint, _sID varchar, _nType bigint,
    OUT nIndex int, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO guild_history (nNo, sID, nType) VALUES (_nNo, _sID, _nType) RETURNING nIndex INTO nIndex;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Guild_SetNotify(_nNo bigint, _sNotifyCharID varchar, _sNotify varchar, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE guilds SET sNoticeAuthor = _sNotifyCharID, sNotice = _sNotify, dNoticeDate = localtimestamp
        WHERE guilds.nNo = _nNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Guild_Member_SetGrade(_nNo bigint, _nCharNo bigint, _nGrade bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE guild_members SET nGrade = _nGrade WHERE guild_members.nNo = _nNo AND guild_members.nCharNo = _nCharNo;
    nRet := CASE WHEN FOUND THEN 0 ELSE -1 END;
END $$;

-- -1 name taken, -2 no such character, -4 the maker is in a guild or an academy, else the number.
CREATE OR REPLACE FUNCTION p_Guild_Make(_sName varchar, _sPassword varchar, _nMaxMembers bigint, _nType bigint,
    _nMakerCharNo bigint, _nMakerPay bigint, _nMakerNeedItemID bigint, OUT nNo int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE
    newNo int;
BEGIN
    IF EXISTS (SELECT 1 FROM guilds g WHERE g.sName = _sName) THEN
        nNo := -1;
    ELSIF NOT EXISTS (SELECT 1 FROM characters c WHERE c.nCharNo = _nMakerCharNo) THEN
        nNo := -2;
    ELSIF EXISTS (SELECT 1 FROM guild_members m WHERE m.nCharNo = _nMakerCharNo)
        OR EXISTS (SELECT 1 FROM academy_members a WHERE a.nCharNo = _nMakerCharNo) THEN
        nNo := -4;
    ELSE
        INSERT INTO guilds (sName, sPassword, nMaxMembers, nType)
            VALUES (_sName, coalesce(_sPassword, ''), _nMaxMembers, _nType) RETURNING nNo INTO newNo;
        INSERT INTO guild_members (nCharNo, nNo, nGrade) VALUES (_nMakerCharNo, newNo, 7);
        INSERT INTO guild_academies (nNo, nMasterCharNo) VALUES (newNo, _nMakerCharNo);
        nNo := newNo;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION p_Guild_Member_Join(_nNo bigint, _nCharNo bigint, _nGrade bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO guild_members (nCharNo, nNo, nGrade) VALUES (_nCharNo, _nNo, _nGrade) ON CONFLICT DO NOTHING;
    nRet := CASE WHEN FOUND THEN 0 ELSE 1 END;
END $$;

CREATE OR REPLACE FUNCTION p_Guild_Member_Leave(_nNo bigint, _nCharNo bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    DELETE FROM guild_members m WHERE m.nNo = _nNo AND m.nCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Guild_GetNo(_sName varchar, OUT nNo int, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    SELECT g.nNo INTO nNo FROM guilds g WHERE g.sName = _sName;
    nRet := CASE WHEN FOUND THEN 0 ELSE -1 END;
    nNo := coalesce(nNo, 0);
END $$;

CREATE OR REPLACE FUNCTION p_Guild_GetMyNo(_nCharNo bigint, OUT nNo int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    nNo := coalesce((SELECT m.nNo FROM guild_members m WHERE m.nCharNo = _nCharNo), 0);
END $$;

-- Guild academies

CREATE OR REPLACE FUNCTION usp_GuildAcademy_Get(_nNo bigint)
RETURNS TABLE (nNo int, nMasterCharNo int, nMaxMembers smallint, nMemberCount int, nPoints int,
    dBuffEndDate timestamp, dNoticeDate timestamp, sNotice varchar, sIntro varchar)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT a.nNo, a.nMasterCharNo, a.nMaxMembers,
            (SELECT count(*)::int FROM academy_members m WHERE m.nNo = a.nNo), a.nPoints,
            a.dBuffEndDate, a.dNoticeDate, a.sNotice, a.sIntro
        FROM guild_academies a WHERE a.nNo = _nNo;
END $$;

CREATE OR REPLACE FUNCTION usp_GuildAcademy_getMemberList(_nNo bigint)
RETURNS TABLE (nCharNo int, nJoinLevel smallint, dJoinDate timestamp, nGrade smallint, sIntro varchar,
    nChatBanTime int, sID varchar, nLevel smallint, sMapIndx varchar, dLastLogin date, nClass smallint)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT m.nCharNo, m.nJoinLevel, m.dJoinDate, m.nGrade, m.sIntro, m.nChatBanTime, c.sID,
            c.nLevel::smallint, c.sMapIndx, c.dLastLogin::date, c.nClass::smallint
        FROM academy_members m JOIN characters c ON c.nCharNo = m.nCharNo
        WHERE m.nNo = _nNo ORDER BY m.dJoinDate, m.nCharNo;
END $$;

CREATE OR REPLACE FUNCTION p_GuildAcademyHistory_Get(_nNo bigint)
RETURNS TABLE (nIndex int, sID varchar, nType int, dDate timestamp)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT h.nIndex, h.sID, h.nType, h.dDate FROM academy_history h
        WHERE h.nNo = _nNo ORDER BY h.nIndex;
END $$;

CREATE OR REPLACE FUNCTION p_GuildAcademyHistory_Add(_nNo bigint, _sID varchar, _nType bigint,
    OUT nIndex int, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO academy_history (nNo, sID, nType) VALUES (_nNo, _sID, _nType) RETURNING nIndex INTO nIndex;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION usp_GuildAcademy_setNotify(_nNo bigint, _sNotify varchar, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE guild_academies SET sNotice = _sNotify, dNoticeDate = localtimestamp WHERE guild_academies.nNo = _nNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION usp_GuildAcademy_setChatBanTime(_nNo bigint, _nCharNo bigint, _nChatBanTime bigint,
    OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE academy_members SET nChatBanTime = _nChatBanTime
        WHERE academy_members.nNo = _nNo AND academy_members.nCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION usp_GuildAcademy_setMaster(_nNo bigint, _nCharNo bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE guild_academies SET nMasterCharNo = _nCharNo WHERE guild_academies.nNo = _nNo;
    nRet := 0;
END $$;

-- Adds the member (join level = current level) or changes the grade of one already there.
CREATE OR REPLACE FUNCTION usp_GuildAcademy_setMember(_nNo bigint, _nCharNo bigint, _nGrade bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE academy_members SET nGrade = _nGrade
        WHERE academy_members.nNo = _nNo AND academy_members.nCharNo = _nCharNo;
    IF NOT FOUND THEN
        INSERT INTO academy_members (nCharNo, nNo, nGrade, nJoinLevel)
            SELECT c.nCharNo, _nNo, _nGrade, c.nLevel FROM characters c WHERE c.nCharNo = _nCharNo
            ON CONFLICT DO NOTHING;
    END IF;
    nRet := CASE WHEN FOUND THEN 0 ELSE 1 END;
END $$;

CREATE OR REPLACE FUNCTION usp_GuildAcademy_delMember(_nNo bigint, _nCharNo bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    DELETE FROM academy_members m WHERE m.nNo = _nNo AND m.nCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION usp_GuildAcademy_setGraduate(_nNo bigint, _nCharNo bigint, _sID varchar, _nClass bigint,
    _nGraduateLevel bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO academy_graduates (nNo, nCharNo, sID, nClass, nGraduateLevel)
        VALUES (_nNo, _nCharNo, _sID, _nClass, _nGraduateLevel);
    nRet := 0;
END $$;

-- Moves a graduate from the academy into the guild with the given grade.
CREATE OR REPLACE FUNCTION usp_GuildAcademy_raiseMember(_nNo bigint, _nCharNo bigint, _nGrade bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    DELETE FROM academy_members m WHERE m.nCharNo = _nCharNo;
    INSERT INTO guild_members (nCharNo, nNo, nGrade) VALUES (_nCharNo, _nNo, _nGrade)
        ON CONFLICT (nCharNo) DO UPDATE SET nNo = excluded.nNo, nGrade = excluded.nGrade,
            dJoinDate = excluded.dJoinDate;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION usp_GuildAcademy_GetMyNo(_nCharNo bigint, OUT nNo int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    nNo := coalesce((SELECT m.nNo FROM academy_members m WHERE m.nCharNo = _nCharNo), 0);
END $$;

-- Records this week's standings as a new week; equal points share a rank.
CREATE OR REPLACE FUNCTION usp_GuildAcademy_setRanking(OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE
    week int;
BEGIN
    SELECT coalesce(max(r.nWeek), 0) + 1 INTO week FROM academy_ranking r;
    INSERT INTO academy_ranking (nWeek, nRank, nNo, sGuildName, nMasterCharNo, sMasterName, nPoints)
        SELECT week, dense_rank() OVER (ORDER BY a.nPoints DESC), a.nNo, g.sName, a.nMasterCharNo,
                coalesce(c.sID, ''), a.nPoints
            FROM guild_academies a JOIN guilds g ON g.nNo = a.nNo
            LEFT JOIN characters c ON c.nCharNo = a.nMasterCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION usp_GuildAcademy_resetAll(OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO academy_resets DEFAULT VALUES;
    UPDATE guild_academies SET nPoints = 0;
    nRet := 0;
END $$;

-- The top nCount of the latest recorded week.
CREATE OR REPLACE FUNCTION usp_GuildAcademy_getRanking(_nCount bigint)
RETURNS TABLE (nWeek int, nRank int, nNo int, sGuildName varchar, nMasterCharNo int, sMasterName varchar,
    nPoints int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT r.nWeek, r.nRank, r.nNo, r.sGuildName, r.nMasterCharNo, r.sMasterName, r.nPoints
        FROM academy_ranking r WHERE r.nWeek = (SELECT max(x.nWeek) FROM academy_ranking x)
        ORDER BY r.nRank, r.nNo LIMIT _nCount;
END $$;

CREATE OR REPLACE FUNCTION usp_GuildAcademyReset_Get()
RETURNS TABLE (dDate timestamp)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT r.dDate FROM academy_resets r ORDER BY r.dDate, r.nIndex;
END $$;

-- Mentors (holy promise). Rows of both readers: 0 master or apprentice CharNo, 1 the other side,
-- 2 register date, 3 class, 4 map, 5 name, 6 level, 7 last login.

CREATE OR REPLACE FUNCTION p_HolyPromise_Get(_nCharNo bigint)
RETURNS TABLE (nUpCharNo int, nCharNo int, dRegister timestamp, nClass int, sMapIndx varchar, sID varchar,
    nLevel int, dLastLogin timestamp)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT h.nUpCharNo, h.nCharNo, h.dRegister, c.nClass, c.sMapIndx, c.sID, c.nLevel, c.dLastLogin
        FROM holy_promise h JOIN characters c ON c.nCharNo = h.nUpCharNo WHERE h.nCharNo = _nCharNo;
    -- No master: one row with 0 and the character's last register date.
    IF NOT FOUND THEN
        RETURN QUERY SELECT 0, _nCharNo::int,
            coalesce((SELECT c.dPromiseDate FROM characters c WHERE c.nCharNo = _nCharNo), '1900-01-01'::timestamp),
            0, ''::varchar, ''::varchar, 0, '1900-01-01'::timestamp;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION p_HolyPromise_GetMember(_nCharNo bigint)
RETURNS TABLE (nCharNo int, nUpCharNo int, dRegister timestamp, nClass int, sMapIndx varchar, sID varchar,
    nLevel int, dLastLogin timestamp)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT h.nCharNo, h.nUpCharNo, h.dRegister, c.nClass, c.sMapIndx, c.sID, c.nLevel, c.dLastLogin
        FROM holy_promise h JOIN characters c ON c.nCharNo = h.nCharNo
        WHERE h.nUpCharNo = _nCharNo ORDER BY h.dRegister, h.nCharNo;
END $$;

-- 2 the master has the most apprentices allowed, 4 the apprentice has a master (or cannot have one).
CREATE OR REPLACE FUNCTION p_HolyPromise_Set(_nMAXPROMISEMEMBER bigint, _nCharNo bigint, _nUpCharNo bigint,
    _nFlags bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF (SELECT count(*) FROM holy_promise h WHERE h.nUpCharNo = _nUpCharNo) >= _nMAXPROMISEMEMBER THEN
        nRet := 2;
    ELSIF EXISTS (SELECT 1 FROM holy_promise h WHERE h.nCharNo = _nCharNo)
        OR _nCharNo = _nUpCharNo
        OR (SELECT count(*) FROM characters c WHERE c.nCharNo IN (_nCharNo, _nUpCharNo)) < 2 THEN
        nRet := 4;
    ELSE
        INSERT INTO holy_promise (nCharNo, nUpCharNo) VALUES (_nCharNo, _nUpCharNo);
        UPDATE characters SET dPromiseDate = localtimestamp WHERE characters.nCharNo = _nCharNo;
        nRet := 0;
    END IF;
END $$;

-- The master drops an apprentice.
CREATE OR REPLACE FUNCTION p_HolyPromise_DelChar(_nDelCharNo bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    DELETE FROM holy_promise h WHERE h.nCharNo = _nDelCharNo;
    nRet := 0;
END $$;

-- The apprentice leaves its master; the 24 hour wait starts again.
CREATE OR REPLACE FUNCTION p_HolyPromise_Del(_nCharNo bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    DELETE FROM holy_promise h WHERE h.nCharNo = _nCharNo;
    UPDATE characters SET dPromiseDate = localtimestamp WHERE characters.nCharNo = _nCharNo;
    nRet := 0;
END $$;

-- nCharNo is the apprentice who earned the money; its master's share waits for the master's login.
CREATE OR REPLACE FUNCTION usp_HolyPromise_setMoney(_nCharNo bigint, _nRewardMoney bigint, _nLevelGap bigint,
    OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE characters SET nPromiseMoney = characters.nPromiseMoney + _nRewardMoney
        FROM holy_promise h WHERE h.nCharNo = _nCharNo AND characters.nCharNo = h.nUpCharNo;
    nRet := CASE WHEN FOUND THEN 0 ELSE 1 END;
END $$;

-- nRet 0 and the amount (then cleared) when money waits, else nRet 1 and 0.
CREATE OR REPLACE FUNCTION usp_HolyPromise_getRemainMoney(_nCharNo bigint, OUT nRet int, OUT nAmount bigint)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    SELECT c.nPromiseMoney INTO nAmount FROM characters c WHERE c.nCharNo = _nCharNo FOR UPDATE;
    IF coalesce(nAmount, 0) > 0 THEN
        UPDATE characters SET nPromiseMoney = 0 WHERE characters.nCharNo = _nCharNo;
        nRet := 0;
    ELSE
        nAmount := 0;
        nRet := 1;
    END IF;
END $$;
