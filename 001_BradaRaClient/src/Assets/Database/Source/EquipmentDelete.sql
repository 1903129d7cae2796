-- The global bias and darks of the equipment go with it, its nights keep no equipment (foreign keys)
DELETE FROM EQUIPMENT WHERE EQU_ID = {0}
