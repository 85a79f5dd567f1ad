-- Tables of config.mdb that the updater cleans up (job 3: rows of category '1512').
CREATE TABLE ppcat (cid TEXT);
CREATE TABLE ppoption (cid TEXT);
