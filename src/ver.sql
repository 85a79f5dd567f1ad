-- Table of ver.mdb, beside the updated program: its one row names the installed software and its version.
CREATE TABLE ver (
  soft_id INTEGER,
  version INTEGER,
  soft_name TEXT,
  file_name TEXT,
  en_name TEXT,
  new_ver INTEGER
);
