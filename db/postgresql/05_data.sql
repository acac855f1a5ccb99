-- Rows the back end expects its installation to have made: the registry's System root key and,
-- under it, the TrsClusters key that the cluster management keeps its clusters under.
INSERT INTO velvovo_registry (parentkey, name)
SELECT 0, 'System'
WHERE NOT EXISTS (SELECT 1 FROM velvovo_registry WHERE parentkey = 0 AND lower(name) = 'system');

INSERT INTO velvovo_registry (parentkey, name)
SELECT r.registrykey, 'TrsClusters' FROM velvovo_registry r
WHERE r.parentkey = 0 AND lower(r.name) = 'system'
  AND NOT EXISTS (SELECT 1 FROM velvovo_registry c WHERE c.parentkey = r.registrykey AND lower(c.name) = 'trsclusters');

-- The other root keys the registry opens (IRegistry.Users, Domains, SsoProfile, Local), made here
-- once rather than by whichever request first opens them.
INSERT INTO velvovo_registry (parentkey, name)
SELECT 0, k.name FROM (VALUES ('Users'), ('Domains'), ('SsoProfile'), ('Local')) AS k(name)
WHERE NOT EXISTS (SELECT 1 FROM velvovo_registry r WHERE r.parentkey = 0 AND lower(r.name) = lower(k.name));

-- The key the formatted attributes are kept under (FormattedAttributeManager opens it under System).
INSERT INTO velvovo_registry (parentkey, name)
SELECT r.registrykey, 'Formatted Attributes' FROM velvovo_registry r
WHERE r.parentkey = 0 AND lower(r.name) = 'system'
  AND NOT EXISTS (SELECT 1 FROM velvovo_registry c WHERE c.parentkey = r.registrykey AND lower(c.name) = 'formatted attributes');

-- The products the back end looks up by name (IProducts.GetProductByName): its installation lists
-- them in velvovo_products (the VLM privileges look up ectdXpresso, the validation plugin TradeSecret,
-- the NeeS plugin VELVOVOPublisher and NeeS, its publishing logics Publication and its recent dossiers Pub). The
-- code knows some by key: eCTD 1 and Publisher 2 (the reviews of MyReview, the attribute mappings of
-- Compile and Publisher), and the viewer's ProductKey VLM 3, ISM 4, Global 5, Viewer 6; so these come first.
INSERT INTO velvovo_products (productname)
SELECT p.name FROM (VALUES (1, 'Ectd'), (2, 'Publisher'), (3, 'VLM'), (4, 'ISM'), (5, 'Global'), (6, 'Viewer'),
    (7, 'eCTDXPress'), (8, 'iSight'), (9, 'Security'), (10, 'ectdXpresso'), (11, 'TradeSecret'), (12, 'VELVOVOPublisher'),
    (13, 'Publication'), (14, 'Pub'), (15, 'NeeS')) AS p(n, name)
WHERE NOT EXISTS (SELECT 1 FROM velvovo_products v WHERE lower(v.productname) = lower(p.name))
ORDER BY p.n;
