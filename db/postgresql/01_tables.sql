-- Tables the DB access classes read and write, in their plainest form.
-- Column names are unquoted, so PostgreSQL folds them to lower case; the readers' mixed-case
-- column names still match (Npgsql looks names up case-insensitively).

CREATE TABLE IF NOT EXISTS ipub_volume (
    volumekey            bigserial PRIMARY KEY,
    volumename           varchar(1000) NOT NULL,
    publicationkey       bigint NOT NULL,
    islocked             bigint NOT NULL DEFAULT 0,
    coverpagekey         bigint,
    masterpagekey        bigint,
    masterpagetype       integer NOT NULL DEFAULT 0,
    outputobjectkey      bigint,
    outputlocation       varchar(1500),
    sortorder            double precision NOT NULL DEFAULT 0,
    printeroutputfilekey bigint,
    outputpdfversion     varchar(100),
    isdeleted            integer NOT NULL DEFAULT 0
);
