-- Target names and result targets unknown to the referential lose their '-', '/' and spaces (Sh2-155 -> Sh2155), as their folders
UPDATE TARGET SET TAR_NAME = REPLACE(REPLACE(REPLACE(TAR_NAME, '-', ''), '/', ''), ' ', '')
WHERE TAR_NAME NOT IN (SELECT TAR_ID FROM REF_TARGET);
UPDATE RESULT SET RES_TARGET = REPLACE(REPLACE(REPLACE(RES_TARGET, '-', ''), '/', ''), ' ', '')
WHERE RES_TARGET NOT IN (SELECT TAR_ID FROM REF_TARGET);
