-- TAR_ID is the referential target ID (the name of its folders)
SELECT T.TAR_ID, T.CAT_ID, C.CAT_DIR
FROM REF_TARGET T
LEFT JOIN REF_CATALOG C ON C.CAT_ID = T.CAT_ID
WHERE lower(T.TAR_ID) = lower({0})
