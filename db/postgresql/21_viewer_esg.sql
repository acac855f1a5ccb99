-- The viewer's FDA ESG NextGen gateway: the submissions sent (one row each, its status following
-- the gateway's acknowledgements) and the acknowledgements the gateway returned (one of a type a
-- submission: ACK1, ACK2, ACK3).

CREATE TABLE IF NOT EXISTS vwr_esgnextgen_submission (
    id                       bigserial PRIMARY KEY,
    coreid                   varchar,
    submissionkey            bigint,
    dossierkey               bigint,
    dossiername              varchar,
    sequencenumbers          varchar,
    submissiontype           varchar,
    status                   varchar,
    center                   varchar,
    description              text,
    region                   varchar,
    submitteddate            timestamp,
    lastupdated              timestamp,
    createdby                varchar,
    updatingby               varchar,
    testsubmission           boolean NOT NULL DEFAULT false
);
CREATE INDEX IF NOT EXISTS vwr_esgnextgen_submission_coreid ON vwr_esgnextgen_submission (coreid);

CREATE TABLE IF NOT EXISTS vwr_esgnextgen_statusdetail (
    id                       bigserial PRIMARY KEY,
    submissiongatewayid      bigint NOT NULL REFERENCES vwr_esgnextgen_submission (id) ON DELETE CASCADE,
    acktype                  varchar NOT NULL,
    subject                  varchar,
    fromaddress              varchar,
    toaddress                varchar,
    filetype                 varchar,
    filecountidentified      integer,
    filecountreceived        integer,
    totalfilesize            varchar,
    originationdatetime      timestamp,
    centerreceiptdatetime    timestamp,
    rawcontentpath           varchar,
    companyname              varchar,
    UNIQUE (submissiongatewayid, acktype)
);

-- A deleted submission takes its gateway rows (and so their acknowledgements) with it.
CREATE OR REPLACE FUNCTION spdeletegatewaybysubmissionkey(p_submissionkey bigint)
RETURNS integer AS $$
    WITH deleted AS (DELETE FROM vwr_esgnextgen_submission WHERE submissionkey = p_submissionkey RETURNING 1)
    SELECT count(*)::integer FROM deleted;
$$ LANGUAGE sql;
