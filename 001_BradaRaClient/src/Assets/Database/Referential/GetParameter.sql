-- REF_PARAMETER exists only in the referential database (Database.db)
SELECT PAR_VALUE
FROM REF_PARAMETER
WHERE PAR_ID = {0}
