-- The viewer's index of the submissions of its dossiers and of their eCTD and regional metadata
-- (one row a metadata value: the attribute by its name, the value as the envelope or backbone gave it).
CREATE TABLE IF NOT EXISTS vwr_indx_submission (
    submissionkey            serial PRIMARY KEY,
    dossierkey               bigint,
    ectdconnectionkey        integer,
    applicationname          varchar,
    sequencenumber           varchar,
    description              varchar,
    indexobjectid            varchar,
    regionalobjectid         varchar,
    lastmodifieddate         timestamp,
    lastcacheddate           timestamp,
    lastupdatetime           timestamp,
    inactive                 integer,
    dossiertype              varchar
);
CREATE INDEX IF NOT EXISTS ix_vwr_indx_submission_dossier ON vwr_indx_submission (dossierkey);

CREATE TABLE IF NOT EXISTS vwr_indx_attributename (
    attrnamekey              serial PRIMARY KEY,
    attrname                 varchar NOT NULL,
    displayname              varchar
);

CREATE TABLE IF NOT EXISTS vwr_indx_metadata (
    attrnamekey              integer,
    submissionkey            integer NOT NULL,
    value                    varchar
);
CREATE INDEX IF NOT EXISTS ix_vwr_indx_metadata_submission ON vwr_indx_metadata (submissionkey);

-- The metadata of a dossier's submissions, a sequence after the other (the metadata dialog's reading).
CREATE OR REPLACE FUNCTION fnvwrgetsubmissionmetadatabydossier(p_dossierkey bigint)
RETURNS TABLE (sequencenumber varchar, dossiertype varchar, attrname varchar, value varchar) AS $$
    SELECT s.sequencenumber, s.dossiertype, a.attrname, m.value
    FROM vwr_indx_submission s
    JOIN vwr_indx_metadata m ON m.submissionkey = s.submissionkey
    JOIN vwr_indx_attributename a ON a.attrnamekey = m.attrnamekey
    WHERE s.dossierkey = p_dossierkey AND m.value <> '[NULL]'
    ORDER BY s.sequencenumber, a.attrname, m.value;
$$ LANGUAGE sql STABLE;

-- The submission type of a dossier's submissions, with the dossier's region and the submission's dossier type
-- (the outline's labels of the sequence nodes).
CREATE OR REPLACE FUNCTION fnvwrgetsequencemetadatabydossier(p_dossierkey bigint)
RETURNS TABLE (sequencenumber varchar, value varchar, region varchar, dossiertype varchar) AS $$
    SELECT m.sequencenumber, m.value, d.region, m.dossiertype
    FROM fnvwrgetsubmissionmetadatabydossier(p_dossierkey) m
    JOIN vwr_archivedossier d ON d.dossierkey = p_dossierkey
    WHERE m.attrname = 'submission-type';
$$ LANGUAGE sql STABLE;
