-- Rows sign-in expects its installation to have made: the system group ADMINISTRATORS, whose
-- members get the system alerts (an IP address blocked), and the system user UnknownUser, under
-- which the failed sign-ins of unknown user names and blocked addresses are audited. UnknownUser
-- is disabled (status bit 256) and has no password, so nobody signs in with it.
INSERT INTO velvovo_usergroup (type, username, description, issystem, status, usercategory, isdeleted)
SELECT 2, 'ADMINISTRATORS', 'Administrators', 1, 0, 0, 0
WHERE NOT EXISTS (SELECT 1 FROM velvovo_usergroup WHERE type = 2 AND lower(username) = 'administrators');

INSERT INTO velvovo_usergroup (type, username, description, issystem, status, usercategory, isdeleted)
SELECT 1, 'UnknownUser', 'Failed sign-ins of unknown users', 1, 256, 0, 0
WHERE NOT EXISTS (SELECT 1 FROM velvovo_usergroup WHERE type = 1 AND lower(username) = 'unknownuser');

-- The system user AgentAdmin (App.config setting SystemUserName) that the viewer's agents work as;
-- disabled and without a password like UnknownUser, it only holds the DMS mappings the agents use.
INSERT INTO velvovo_usergroup (type, username, description, issystem, status, usercategory, isdeleted)
SELECT 1, 'AgentAdmin', 'The viewer agents'' account', 1, 256, 0, 0
WHERE NOT EXISTS (SELECT 1 FROM velvovo_usergroup WHERE type = 1 AND lower(username) = 'agentadmin');
