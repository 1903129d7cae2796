-- The lower-cased name given; the system name (TAR_ID) has no '-', '/' or ' '
SELECT TAR_ID
FROM REF_TARGET
WHERE lower(TAR_ID) = replace(replace(replace({0}, '-', ''), '/', ''), ' ', '')
   OR lower(TAR_MESSIER) = {0}
   OR lower(TAR_NGC) = {0}
   OR lower(TAR_IC) = {0}
   OR lower(TAR_CALDWELL) = {0}
   OR lower(TAR_SH2) = {0}
ORDER BY CASE WHEN lower(TAR_ID) = {0} THEN 0 ELSE 1 END, TAR_ID
LIMIT 1
