-- Values: target name pattern, catalog, type, constellation, season (NULL = any)
SELECT COUNT(*) AS TOTAL
FROM RESULT R
JOIN REF_TARGET T ON T.TAR_ID = R.RES_TARGET
LEFT JOIN REF_CONSTELLATION O ON O.CON_ID = T.CON_ID
WHERE ({0} IS NULL OR lower(T.TAR_ID) LIKE {0} OR lower(T.TAR_NAME) LIKE {0})
  AND ({1} IS NULL OR T.CAT_ID = {1})
  AND ({2} IS NULL OR T.TYP_ID = {2})
  AND ({3} IS NULL OR T.CON_ID = {3})
  AND ({4} IS NULL OR O.SEA_ID = {4})
