-- Filter on the referential target T and its constellation O, appended to a query.
-- Values: target name pattern, catalog, type, constellation, season, magnitude min and max (NULL = any)
WHERE ({0} IS NULL OR lower(T.TAR_ID) LIKE {0} OR lower(T.TAR_NAME) LIKE {0})
  AND ({1} IS NULL OR T.CAT_ID = {1})
  AND ({2} IS NULL OR T.TYP_ID = {2})
  AND ({3} IS NULL OR T.CON_ID = {3})
  AND ({4} IS NULL OR O.SEA_ID = {4})
  AND ({5} IS NULL OR T.TAR_MAG >= {5})
  AND ({6} IS NULL OR T.TAR_MAG <= {6})
