-- Jobs and files: what the job queue widgets read.

-- Every job that has run, with its run time in seconds, its product ('Publisher' under the name
-- the widgets use, 'Publishing'), its item as application key and sub item as submission key, and
-- for eCTD jobs the region and version of the submission's regional template. A queued job's start
-- and end are the code's DateTime.MaxValue, infinity here: it has not run.
CREATE OR REPLACE VIEW velvovo_jobqueuetiming AS
SELECT q.jobkey, q.jobtype, q.jobstatus, q.username, q.creationdate, q.enddate,
       COALESCE(q.itemkey, 0) AS applicationkey,
       COALESCE(q.subitemkey, 0) AS submissionkey,
       CASE WHEN p.productname = 'Publisher' THEN 'Publishing' ELSE COALESCE(p.productname, '') END AS productname,
       CAST(EXTRACT(EPOCH FROM (q.enddate - q.startdate)) AS integer) AS totalsecond,
       COALESCE(r.region, '') AS region,
       COALESCE(r.regionversion, '') AS regionversion
FROM velvovo_jobqueue q
LEFT JOIN velvovo_products p ON p.productkey = q.productkey
LEFT JOIN LATERAL (
    SELECT t.type AS region, t.version AS regionversion
    FROM ectd_nodegroup g JOIN ectd_template t ON t.templatekey = g.templatekey
    WHERE p.productname IN ('eCTDXPress', 'Viewer') AND g.submissionkey = q.subitemkey
      AND g.isdeleted = 0 AND t.category = 'REGIONAL'
    ORDER BY g.nodegroupkey LIMIT 1
) r ON true
WHERE isfinite(q.startdate) AND isfinite(q.enddate) AND q.enddate >= q.startdate;
