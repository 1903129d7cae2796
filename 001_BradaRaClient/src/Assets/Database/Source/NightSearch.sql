-- Arguments: first and last date, site, equipment, words of the title, words of a target name
SELECT N.*, S.*, E.*
FROM NIGHT N
LEFT JOIN SITE S ON S.SIT_ID = N.SIT_ID
LEFT JOIN EQUIPMENT E ON E.EQU_ID = N.EQU_ID
WHERE ({0} IS NULL OR N.NIG_DATE / 1000000 >= {0} / 1000000)
    AND ({1} IS NULL OR N.NIG_DATE / 1000000 <= {1} / 1000000)
    AND ({2} IS NULL OR N.SIT_ID = {2})
    AND ({3} IS NULL OR N.EQU_ID = {3})
    AND ({4} IS NULL OR {4} = '' OR N.NIG_TITLE LIKE '%' || {4} || '%')
    AND ({5} IS NULL OR {5} = '' OR EXISTS (SELECT 1 FROM TARGET T WHERE T.NIG_ID = N.NIG_ID AND T.TAR_NAME LIKE '%' || {5} || '%'))
ORDER BY N.NIG_DATE DESC, N.NIG_ID DESC;
