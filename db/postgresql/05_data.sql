-- Rows the back end expects its installation to have made: the registry's System root key and,
-- under it, the TrsClusters key that the cluster management keeps its clusters under.
INSERT INTO velvovo_registry (parentkey, name)
SELECT 0, 'System'
WHERE NOT EXISTS (SELECT 1 FROM velvovo_registry WHERE parentkey = 0 AND lower(name) = 'system');

INSERT INTO velvovo_registry (parentkey, name)
SELECT r.registrykey, 'TrsClusters' FROM velvovo_registry r
WHERE r.parentkey = 0 AND lower(r.name) = 'system'
  AND NOT EXISTS (SELECT 1 FROM velvovo_registry c WHERE c.parentkey = r.registrykey AND lower(c.name) = 'trsclusters');

-- The key the formatted attributes are kept under (FormattedAttributeManager opens it under System).
INSERT INTO velvovo_registry (parentkey, name)
SELECT r.registrykey, 'Formatted Attributes' FROM velvovo_registry r
WHERE r.parentkey = 0 AND lower(r.name) = 'system'
  AND NOT EXISTS (SELECT 1 FROM velvovo_registry c WHERE c.parentkey = r.registrykey AND lower(c.name) = 'formatted attributes');

-- The products the back end looks up by name (IProducts.GetProductByName): its installation lists
-- them in velvovo_products (the VLM privileges look up ectdXpresso, the validation plugin TradeSecret,
-- the NeeS plugin VELVOVOPublisher, its publishing logics Publication and its recent dossiers Pub; the
-- VLM logics, which the NeeS job logic derives from, VLM).
INSERT INTO velvovo_products (productname)
SELECT p.name FROM (VALUES ('ISM'), ('eCTDXPress'), ('Viewer'), ('Publisher'), ('iSight'), ('Security'), ('Ectd'),
    ('ectdXpresso'), ('TradeSecret'), ('VELVOVOPublisher'), ('Publication'), ('Pub'), ('VLM')) AS p(name)
WHERE NOT EXISTS (SELECT 1 FROM velvovo_products v WHERE lower(v.productname) = lower(p.name));
