-- The files are added again to the destination night by the caller; the results follow the night.
UPDATE RESULT SET NIG_ID = {1} WHERE NIG_ID = {0};
