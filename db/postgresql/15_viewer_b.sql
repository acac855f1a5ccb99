-- The viewer's correspondence settings: the regular (DMS folder) and FirstDoc lists are one
-- configuration entry each, read as XML and rewritten in place (Application type, 6); an
-- installation starts them empty.
INSERT INTO vwr_config (configentry, configvalue, configtype)
SELECT e.entry, '', 6 FROM (VALUES ('GARVANEX.Correspondence.DMS'), ('GARVANEX.Correspondence.FD')) AS e(entry)
WHERE NOT EXISTS (SELECT 1 FROM vwr_config c WHERE c.configentry = e.entry);
