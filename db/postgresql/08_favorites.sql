-- The favorites of the eCTD plugin (Common.Core.Logic.Favorite): a user's links, private to the user
-- or public to every user of the product; a deleted favorite keeps its row with isdeleted = 1.
CREATE TABLE IF NOT EXISTS velvovo_favorite (
    favoritekey              bigserial PRIMARY KEY,
    title                    varchar(4000),
    link                     varchar(4000),
    lastupdate               timestamp,
    lastcheckdate            timestamp,
    isdeleted                integer DEFAULT 0,
    userkey                  bigint NOT NULL,
    accesstype               bigint,
    productkey               integer
);

CREATE INDEX IF NOT EXISTS velvovo_favorite_user ON velvovo_favorite (userkey);
