-- Stands in for the customer's js_mes database (MySQL): the tables and columns that DataClientZN's SQL reads,
-- with a few modules, some flashed more than once.
DROP DATABASE IF EXISTS js_mes;
CREATE DATABASE js_mes DEFAULT CHARACTER SET utf8mb4;
USE js_mes;

CREATE TABLE df_bom_basic (
    bomid VARCHAR(40) PRIMARY KEY
);

CREATE TABLE df_wo_info (
    workorder_id VARCHAR(40) PRIMARY KEY,
    bomid VARCHAR(40)
);

CREATE TABLE lotbasis (
    module_id VARCHAR(40) PRIMARY KEY,
    workorder_id VARCHAR(40)
);

CREATE TABLE rt_eqp_flash (
    id INT AUTO_INCREMENT PRIMARY KEY,
    module_id VARCHAR(40),
    test_datetime DATETIME,
    isc DOUBLE, voc DOUBLE, pmax DOUBLE, vpm DOUBLE, ipm DOUBLE, ff DOUBLE
);

INSERT INTO df_bom_basic VALUES ('BOM-590'), ('BOM-585');
INSERT INTO df_wo_info VALUES ('WO2612001', 'BOM-590'), ('WO2612002', 'BOM-585');
INSERT INTO lotbasis VALUES ('ZN2612010001', 'WO2612001'), ('ZN2612010002', 'WO2612002'), ('ZN2612020003', 'WO2612001');

INSERT INTO rt_eqp_flash (module_id, test_datetime, isc, voc, pmax, vpm, ipm, ff) VALUES
('ZN2612010001', '2026-12-01 08:12:40', 14.10, 52.20, 587.95, 43.90, 13.39, 0.7988),
('ZN2612010001', '2026-12-01 10:30:05', 14.13, 52.33, 591.46, 44.11, 13.41, 0.7999),
('ZN2612010001', '2026-11-30 22:04:51', 14.05, 52.11, 585.20, 43.80, 13.36, 0.7993),
('ZN2612010002', '2026-12-01 09:45:12', 14.08, 52.18, 586.47, 43.92, 13.35, 0.7982),
('ZN2612020003', '2026-12-02 14:05:33', 14.15, 52.36, 591.30, 44.10, 13.41, 0.7981),
('ZN2612020003', '2026-12-02 13:20:10', 14.11, 52.30, 589.02, 44.00, 13.39, 0.7982);
