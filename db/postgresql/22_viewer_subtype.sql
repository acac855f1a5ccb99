-- The subtypes of the non-eCTD dossiers (SubTypeDBAccess): a dossier folder holding a file that
-- matches the criteria ('|' between file name patterns, searched dnplevel folders down) is a
-- non-eCTD dossier of the type when isautomatch = 1; the discovery tries them in subtypeorder.
CREATE TABLE IF NOT EXISTS vwr_subtype (
    subtypekey               serial PRIMARY KEY,
    type                     varchar NOT NULL,
    criteria                 varchar NOT NULL,
    dnplevel                 integer NOT NULL DEFAULT 0,
    isautomatch              integer NOT NULL DEFAULT 0,
    subtypeorder             integer NOT NULL DEFAULT 0
);

-- The named views of a TMF dossier (its folders given by '|'-separated filters); deleting a dossier
-- (DossierDBAccess.DeleteDossier) removes its views and their grants with it.
CREATE TABLE IF NOT EXISTS vwr_tmfview (
    tmfviewkey               bigserial PRIMARY KEY,
    dossierkey               bigint NOT NULL,
    tmfname                  varchar,
    viewfilter               varchar,
    creatorkey               bigint
);
