-- Page (from 1) and page size after the TargetFilter
ORDER BY C.CAT_ID, length(T.TAR_ID), T.TAR_ID, R.RES_DATE DESC, R.RES_ID
LIMIT {8} OFFSET ({7} - 1) * {8}
