-- World manager database: accounts and characters.

CREATE OR REPLACE FUNCTION p_Account_Get(_sUserID varchar)
RETURNS TABLE (nAccountNo int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT a.nAccountNo FROM accounts a WHERE a.sUserID = _sUserID;
END $$;

-- Adds the account when missing and returns its number either way.
CREATE OR REPLACE FUNCTION p_Account_Create(_sUserID varchar, OUT nAccountNo int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    SELECT a.nAccountNo INTO nAccountNo FROM accounts a WHERE a.sUserID = _sUserID;
    IF NOT FOUND THEN
        INSERT INTO accounts (sUserID) VALUES (_sUserID) RETURNING nAccountNo INTO nAccountNo;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION p_Char_GetList(_nAccountNo bigint)
RETURNS TABLE (nCharNo int, nSlot int, sID varchar, nLevel int, nClass int, nGender int, nHair int, nFace int,
    nVoice int, sMapIndx varchar, nFriendPoint int, nPrisonTime int, nTutorialState int, nTutorialStep int,
    bShortcutSize bytea, bWindowPos bytea)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY SELECT c.nCharNo, c.nSlot, c.sID, c.nLevel, c.nClass, c.nGender, c.nHair, c.nFace, c.nVoice,
            c.sMapIndx, c.nFriendPoint, c.nPrisonTime, c.nTutorialState, c.nTutorialStep, c.bShortcutSize, c.bWindowPos
        FROM characters c WHERE c.nAccountNo = _nAccountNo ORDER BY c.nSlot;
END $$;

-- -1 name taken, -2 slot taken, else the new number.
CREATE OR REPLACE FUNCTION p_Char_Create(_nAccountNo bigint, _nSlot bigint, _sID varchar, _nGender bigint,
    _nHair bigint, _nClass bigint, _sMapIndx varchar, OUT nCharNo int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF EXISTS (SELECT 1 FROM characters c WHERE c.sID = _sID) THEN
        nCharNo := -1;
    ELSIF EXISTS (SELECT 1 FROM characters c WHERE c.nAccountNo = _nAccountNo AND c.nSlot = _nSlot) THEN
        nCharNo := -2;
    ELSE
        INSERT INTO characters (nAccountNo, nSlot, sID, nGender, nHair, nClass, sMapIndx)
            VALUES (_nAccountNo, _nSlot, _sID, _nGender, _nHair, _nClass, coalesce(_sMapIndx, ''))
            RETURNING nCharNo INTO nCharNo;
    END IF;
END $$;

-- Rows in the other tables go with the character (ON DELETE CASCADE).
CREATE OR REPLACE FUNCTION p_Char_Delete(_nCharNo bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    DELETE FROM characters c WHERE c.nCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Char_Rename(_nCharNo bigint, _sNewID varchar, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF EXISTS (SELECT 1 FROM characters c WHERE c.sID = _sNewID) THEN
        nRet := 1;
    ELSE
        UPDATE characters SET sID = _sNewID WHERE characters.nCharNo = _nCharNo;
        nRet := 0;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION p_Char_GetNo(_sID varchar, OUT nCharNo int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    nCharNo := coalesce((SELECT c.nCharNo FROM characters c WHERE c.sID = _sID), 0);
END $$;

CREATE OR REPLACE FUNCTION p_Char_SetTutorial(_nCharNo bigint, _nTutorialState bigint, _nTutorialStep bigint,
    _sMapIndx varchar, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE characters SET nTutorialState = _nTutorialState, nTutorialStep = _nTutorialStep,
            sMapIndx = coalesce(_sMapIndx, characters.sMapIndx)
        WHERE characters.nCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Char_SetLastLogin(_nCharNo bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE characters SET dLastLogin = localtimestamp WHERE characters.nCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Char_SetGuideView(_nCharNo bigint, _nGuideView bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE characters SET nGuideView = _nGuideView WHERE characters.nCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Char_SetLevel(_nCharNo bigint, _nLevel bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE characters SET nLevel = _nLevel WHERE characters.nCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Char_SetStyle(_nCharNo bigint, _nGender bigint, _nHair bigint, _nFace bigint,
    _nVoice bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE characters SET nGender = _nGender, nHair = _nHair, nFace = _nFace, nVoice = _nVoice
        WHERE characters.nCharNo = _nCharNo;
    nRet := 0;
END $$;

-- nType: 0 shortcut size, 1 window position, 2 key mapping, 3 game option.
CREATE OR REPLACE FUNCTION p_Char_SetOption(_nCharNo bigint, _nType bigint, _bData bytea, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF _nType NOT BETWEEN 0 AND 3 THEN
        nRet := -1;
        RETURN;
    END IF;
    UPDATE characters SET
            bShortcutSize = CASE WHEN _nType = 0 THEN _bData ELSE characters.bShortcutSize END,
            bWindowPos = CASE WHEN _nType = 1 THEN _bData ELSE characters.bWindowPos END,
            bKeyMapping = CASE WHEN _nType = 2 THEN _bData ELSE characters.bKeyMapping END,
            bGameOption = CASE WHEN _nType = 3 THEN _bData ELSE characters.bGameOption END
        WHERE characters.nCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Char_ClearOptions(_nCharNo bigint, OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE characters SET bShortcutSize = NULL, bWindowPos = NULL, bKeyMapping = NULL, bGameOption = NULL
        WHERE characters.nCharNo = _nCharNo;
    DELETE FROM char_shortcuts s WHERE s.nCharNo = _nCharNo;
    nRet := 0;
END $$;

CREATE OR REPLACE FUNCTION p_Char_SetShortcut(_nCharNo bigint, _nIndex bigint, _nFlag bigint, _nInfo bigint,
    OUT nRet int)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO char_shortcuts (nCharNo, nIndex, nFlag, nInfo) VALUES (_nCharNo, _nIndex, _nFlag, _nInfo)
        ON CONFLICT (nCharNo, nIndex) DO UPDATE SET nFlag = excluded.nFlag, nInfo = excluded.nInfo;
    nRet := 0;
END $$;

