create table POS_storedat (NO_STORE varchar(10) not null primary key, NM_STORE nvarchar(50) not null, IDX int not null);
create table POS_userdat (USER_ID varchar(20) not null primary key, NO_STORE varchar(10) not null default '', NO_STORE_HQ varchar(10) not null default '');
create table POS_usermenu (USER_ID varchar(20) not null, MENU_ID varchar(20) not null, primary key (USER_ID, MENU_ID));
create table POS_saledat (comcode varchar(10) not null, sys_date varchar(10) not null, trn_count int not null, sale_amount decimal(18,2) not null, primary key (comcode, sys_date));
