-- The foreign keys delete its lights, mosaics and videos.
DELETE FROM TARGET WHERE TAR_ID = {0};
