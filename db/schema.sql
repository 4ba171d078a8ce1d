-- The MES tables that the weekly-plan import reads and writes (SQLite, for the RemotingProxy
-- stand-in). Quantities are numeric; everything else is text.
CREATE TABLE sys_emp (emp_id TEXT, factory_id TEXT, enabled TEXT);
CREATE TABLE sys_vendor (vendor_id TEXT, vendor_code TEXT, vendor_name TEXT, vendor_sale TEXT, vendor_tel TEXT,
  vendor_fax TEXT, vendor_mtel TEXT, vendor_addr TEXT, vendor_mail TEXT, vendor_pwd TEXT, is_print TEXT, guid TEXT,
  enabled TEXT);
CREATE TABLE sys_issuser (iss_id TEXT, iss_addr TEXT, iss_name TEXT, iss_tel TEXT, iss_mtel TEXT, iss_fax TEXT,
  iss_mail TEXT, iss_no TEXT, enabled TEXT);
CREATE TABLE sys_part (part_id TEXT, part_no TEXT, default_box_qty NUMERIC, enabled TEXT);
CREATE TABLE sys_model_type (type_id TEXT, type_name TEXT, enabled TEXT);
CREATE TABLE xw_pod_det (xw_pod_nbr TEXT, xw_pod_part TEXT);

CREATE TABLE g_buy_weekly (order_no TEXT, weekly_no TEXT, buy_no TEXT, vendor_id TEXT, iss_id TEXT, iss_date TEXT,
  iss_seq TEXT, factory_id TEXT, enabled TEXT, create_userid TEXT, update_userid TEXT,
  create_ymd TEXT DEFAULT (strftime('%Y/%m/%d', 'now', 'localtime')));
CREATE TABLE g_ht_buy_day (order_no TEXT, type_id TEXT, buy_no TEXT, vendor_id TEXT, se_date TEXT, se_time TEXT,
  part_id TEXT, qty NUMERIC, snp_qty NUMERIC, carton_qty NUMERIC, iss_seq TEXT, factory_id TEXT, enabled TEXT,
  create_userid TEXT, update_userid TEXT);
CREATE TABLE g_buy_day (order_no TEXT, type_id TEXT, buy_no TEXT, vendor_id TEXT, se_date TEXT, se_time TEXT,
  part_id TEXT, qty NUMERIC, snp_qty NUMERIC, carton_qty NUMERIC, iss_seq TEXT, factory_id TEXT, enabled TEXT,
  create_userid TEXT, update_userid TEXT);
CREATE TABLE g_buy_day_fact (order_no TEXT, weekly_order_no TEXT, type_id TEXT, buy_no TEXT, vendor_id TEXT,
  se_date TEXT, part_id TEXT, lot_no TEXT, qty NUMERIC, snp_qty NUMERIC, carton_qty NUMERIC, diff_qty NUMERIC,
  status TEXT, is_closed TEXT, factory_id TEXT, enabled TEXT, create_userid TEXT, update_userid TEXT);
CREATE TABLE sys_stock (order_no TEXT, weekly_order_no TEXT, type_id TEXT, buy_no TEXT, vendor_id TEXT, se_date TEXT,
  part_id TEXT, carton_no TEXT, lot_no TEXT, qty NUMERIC, snp_qty NUMERIC, plan_qty NUMERIC, status TEXT,
  iss_seq TEXT, group_no TEXT, factory_id TEXT, enabled TEXT, create_userid TEXT, update_userid TEXT);

-- Counter of the stored procedure sys_create_orderno: one daily sequence per type and prefix.
CREATE TABLE sys_orderno (type TEXT, prefix TEXT, ymd TEXT, seq INTEGER, PRIMARY KEY (type, prefix, ymd));
