-- Sample data for the example (load after src/db_rfid.sql): line 01 with three nodes, two box
-- types and task 202612010001 of 2026-12-01, whose scanned boxes (c_type 0) and handover list
-- (c_type 1) differ.
insert into t_line (c_syslineno, c_lineno, c_linename, c_ofbranch, c_state) values ('L01', '01', N'城东线', '01', 1);
insert into t_node (c_nodeno, c_nodename, c_syslineno) values ('0101', N'城东支行', 'L01');
insert into t_node (c_nodeno, c_nodename, c_syslineno) values ('0102', N'城西支行', 'L01');
insert into t_node (c_nodeno, c_nodename, c_syslineno) values ('0103', N'南门支行', 'L01');
insert into t_arttype (c_arttypeno, c_arttypename) values ('01', N'款箱');
insert into t_arttype (c_arttypeno, c_arttypename) values ('02', N'票据箱');
insert into t_task (c_taskno, c_lineno, c_state) values ('202612010001', 'L01', 2);
insert into t_taskbox (c_taskno, c_type, c_nodeno, c_arttypeno, c_number, c_artno1, c_artno2, c_artno3, c_artno4, c_artno5) values ('202612010001', 0, '0101', '01', 5, 'X001', 'X002', 'X003', 'X004', 'X005');
insert into t_taskbox (c_taskno, c_type, c_nodeno, c_arttypeno, c_number, c_artno1) values ('202612010001', 0, '0102', '02', 1, 'P201');
insert into t_taskbox (c_taskno, c_type, c_nodeno, c_arttypeno, c_number, c_artno1, c_artno2, c_artno3, c_artno4, c_artno5) values ('202612010001', 1, '0101', '01', 5, 'X001', 'X002', 'X003', 'X004', 'X006');
insert into t_taskbox (c_taskno, c_type, c_nodeno, c_arttypeno, c_number, c_artno1) values ('202612010001', 1, '0101', '02', 1, 'P101');
insert into t_taskbox (c_taskno, c_type, c_nodeno, c_arttypeno, c_number, c_artno1, c_artno2) values ('202612010001', 1, '0102', '02', 2, 'P201', 'P202');
GO
