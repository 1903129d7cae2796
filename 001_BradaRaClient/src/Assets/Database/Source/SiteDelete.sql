-- The nights of the site keep no site (foreign keys)
DELETE FROM SITE WHERE SIT_ID = {0}
