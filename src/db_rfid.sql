-- Database db_rfid of the RFID electronic box system: the tables, view and procedure that the
-- library reads. Batches are separated by GO (sqlcmd -d db_rfid -i db_rfid.sql).

-- Lines: c_syslineno is the line's physical number, c_lineno its business number.
create table t_line (
    c_syslineno varchar(20) not null primary key,
    c_lineno varchar(20) not null,
    c_linename nvarchar(50) null,
    c_ofbranch varchar(20) null,
    c_state int not null default 1
)
GO

-- Tasks: c_taskno is yyyyMMdd plus four digits; c_lineno holds the line's c_syslineno;
-- c_state is a TaskState (1 Generate, 2 Dispatch, 3 Progress, 4 Complete, 9 Cancel).
create table t_task (
    c_taskno varchar(12) not null primary key,
    c_lineno varchar(20) not null,
    c_state int not null
)
GO

-- Box types.
create table t_arttype (
    c_arttypeno varchar(10) not null primary key,
    c_arttypename nvarchar(50) not null
)
GO

-- Nodes (bank outlets), each on one line.
create table t_node (
    c_nodeno varchar(20) not null primary key,
    c_nodename nvarchar(50) null,
    c_syslineno varchar(20) not null
)
GO

-- Boxes of a task per node and box type: c_type 0 = scanned, 1 = on the handover list;
-- c_number boxes, whose numbers stand in c_artno1 .. c_artno20.
create table t_taskbox (
    c_taskno varchar(12) not null,
    c_type int not null,
    c_nodeno varchar(20) not null,
    c_arttypeno varchar(10) not null,
    c_number int not null,
    c_artno1 varchar(20),
    c_artno2 varchar(20),
    c_artno3 varchar(20),
    c_artno4 varchar(20),
    c_artno5 varchar(20),
    c_artno6 varchar(20),
    c_artno7 varchar(20),
    c_artno8 varchar(20),
    c_artno9 varchar(20),
    c_artno10 varchar(20),
    c_artno11 varchar(20),
    c_artno12 varchar(20),
    c_artno13 varchar(20),
    c_artno14 varchar(20),
    c_artno15 varchar(20),
    c_artno16 varchar(20),
    c_artno17 varchar(20),
    c_artno18 varchar(20),
    c_artno19 varchar(20),
    c_artno20 varchar(20),
    primary key (c_taskno, c_type, c_nodeno, c_arttypeno)
)
GO

create view v_nodeofline_info as
select l.c_lineno, l.c_linename, n.c_nodeno, n.c_nodename
from t_node n join t_line l on l.c_syslineno = n.c_syslineno
GO

-- The boxes of a task: @type 0 = scanned, 1 = on the handover list; nodes like @bankno.
create procedure sp_rfid_info @taskno varchar(12), @type int, @bankno varchar(20)
as
select l.c_lineno, l.c_linename, n.c_nodename, b.*
from t_taskbox b
join t_task t on t.c_taskno = b.c_taskno
join t_line l on l.c_syslineno = t.c_lineno
join t_node n on n.c_nodeno = b.c_nodeno
where b.c_taskno = @taskno and b.c_type = @type and b.c_nodeno like @bankno
order by b.c_nodeno, b.c_arttypeno
GO
