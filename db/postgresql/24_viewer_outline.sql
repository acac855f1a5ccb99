-- The grouped submissions of the outline (DossierDBAccess): a primary dossier's submission (prsubkey)
-- with the non-primary application's sequence grouped with it; the non-primary dossier and submission
-- keys are set once that dossier is known to the viewer.
CREATE TABLE IF NOT EXISTS vwr_groupedsubmission (
    groupsubkey              bigserial PRIMARY KEY,
    prdossierkey             bigint,
    prsubkey                 integer,
    nprdossierkey            bigint,
    nprsubkey                integer,
    nprappnumber             varchar,
    nprapptype               varchar,
    nprseqnumber             varchar
);

-- The grouped submissions a dossier takes part in, as primary or as non-primary, with the names and
-- sequence numbers of both sides (the outline's view of a dossier's grouped submissions).
CREATE OR REPLACE FUNCTION fnvwrgetgroupsubmission(p_dossierkey bigint)
RETURNS TABLE (groupsubkey bigint, prdossierkey bigint, prsubkey integer, nprdossierkey bigint, nprsubkey integer,
               nprappnumber varchar, nprapptype varchar, nprseqnumber varchar,
               prdossiername varchar, prsequencenumber varchar, nprdossiername varchar) AS $$
    SELECT g.groupsubkey, g.prdossierkey, g.prsubkey, g.nprdossierkey, g.nprsubkey,
           g.nprappnumber, g.nprapptype, g.nprseqnumber,
           pd.dossiername, ps.sequencenumber, nd.dossiername
    FROM vwr_groupedsubmission g
    JOIN vwr_archivedossier pd ON pd.dossierkey = g.prdossierkey
    JOIN vwr_indx_submission ps ON ps.submissionkey = g.prsubkey
    LEFT JOIN vwr_archivedossier nd ON nd.dossierkey = g.nprdossierkey
    WHERE g.prdossierkey = p_dossierkey OR g.nprdossierkey = p_dossierkey
    ORDER BY g.groupsubkey;
$$ LANGUAGE sql STABLE;

-- The sequences of a dossier that another dossier holds too, under the same indexed application number (the
-- outline's duplicated submissions, beside its grouped ones).
CREATE OR REPLACE FUNCTION fnvwrgroupsubmissionsadditiondata(p_dossierkey bigint)
RETURNS TABLE (submissionkey integer, sequencenumber varchar, duplicatedossiername varchar,
               duplicatesequencenumber varchar, applicationnumber varchar) AS $$
    SELECT s.submissionkey, s.sequencenumber, od.dossiername, o.sequencenumber, m.value
    FROM vwr_indx_submission s
    JOIN vwr_indx_metadata m ON m.submissionkey = s.submissionkey
    JOIN vwr_indx_attributename a ON a.attrnamekey = m.attrnamekey AND a.attrname = 'application-number'
    JOIN vwr_indx_submission o ON o.sequencenumber = s.sequencenumber AND o.dossierkey <> s.dossierkey
    JOIN vwr_indx_metadata om ON om.submissionkey = o.submissionkey AND om.attrnamekey = m.attrnamekey AND om.value = m.value
    JOIN vwr_archivedossier od ON od.dossierkey = o.dossierkey
    WHERE s.dossierkey = p_dossierkey AND m.value <> '[NULL]'
    ORDER BY s.sequencenumber, od.dossiername;
$$ LANGUAGE sql STABLE;

-- The agent's delete of a dossier whose folder is gone from its DMS: its submissions go, with their
-- metadata and the grouped submissions they take part in; the dossier row and its other information stay.
CREATE OR REPLACE FUNCTION spdeletedossierbydossierkey(p_dossierkey bigint)
RETURNS integer AS $$
    DELETE FROM vwr_indx_metadata WHERE submissionkey IN (SELECT submissionkey FROM vwr_indx_submission WHERE dossierkey = p_dossierkey);
    DELETE FROM vwr_groupedsubmission WHERE prsubkey IN (SELECT submissionkey FROM vwr_indx_submission WHERE dossierkey = p_dossierkey)
        OR nprsubkey IN (SELECT submissionkey FROM vwr_indx_submission WHERE dossierkey = p_dossierkey);
    WITH deleted AS (DELETE FROM vwr_indx_submission WHERE dossierkey = p_dossierkey RETURNING 1)
    SELECT count(*)::integer FROM deleted;
$$ LANGUAGE sql;
