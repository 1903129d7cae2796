-- The files with this filter keep no filter (foreign keys)
DELETE FROM FILTER WHERE FIL_CODE = {0}
