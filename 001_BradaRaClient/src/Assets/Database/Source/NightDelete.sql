-- The foreign keys delete the biases, darks, flats, the targets and their files; the results lose their night.
DELETE FROM NIGHT WHERE NIG_ID = {0};
