-- The tables (TOCs) of a publication: ipub_toc, read with the publication (the table objects of
-- the publisher) and by the table templates' "used by" lookup.
CREATE TABLE IF NOT EXISTS ipub_toc (
    tockey                   bigserial PRIMARY KEY,
    publicationkey           bigint,
    toctemplatekey           bigint,
    masterpagekey            bigint,
    name                     varchar,
    type                     integer,
    tablecontenttype         integer,
    formatstring             varchar,
    usenodenumber            integer,
    addparentnode            integer,
    includetablenodes        integer,
    donotlinkextracolumns    integer,
    ignoreemptyoutlinenodes  integer,
    useshortnodetitle        integer,
    matchrules               varchar,
    isdeleted                integer DEFAULT 0
);
