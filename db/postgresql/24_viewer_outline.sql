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
