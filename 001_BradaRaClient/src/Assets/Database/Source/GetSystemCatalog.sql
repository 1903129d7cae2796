-- Catalogue of a target of the referential copy (the target name is its system name, REF_TARGET.TAR_ID)
SELECT C.*
FROM REF_TARGET T
JOIN REF_CATALOG C ON C.CAT_ID = T.CAT_ID
WHERE lower(T.TAR_ID) = lower({0});
