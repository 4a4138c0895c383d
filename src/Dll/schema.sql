-- DocsCloudSync 로컬 DB (Dll/dev) 스키마. 첫 실행 때 DBSqlite.fCreateDB 가 이것으로 DB 를 만든다.
-- 열 순서는 읽는 쪽(Configuration, LoginUser, FileEvent, EnableFileExt)의 순서를 따른다.

create table tblconfiguration (
    Id integer primary key,
    Category text,
    Key text,
    Value text,
    Descrption text
);

create table tbluser (
    LoginType text,
    UserID text,
    UserName text,
    JicwiName text,
    OrgName text,
    CorpCode text,
    Email text,
    DocsUrl text,
    AuthKey text
);

create table tblfileevent (
    EventNo integer primary key autoincrement,
    EventType text,
    FileType text,
    RootPath text,
    FileName text,
    FilePath text,
    OldFileName text,
    OldFilePath text,
    Status text,
    Percent integer,
    Message text,
    EventTime text
);

create table tbllogfileevent (
    EventNo integer,
    EventType text,
    FileType text,
    RootPath text,
    FileName text,
    FilePath text,
    OldFileName text,
    OldFilePath text,
    Status text,
    Percent integer,
    Message text,
    EventTime text
);

create table tblenablefilext (
    No integer primary key autoincrement,
    Name text,
    DefaultYN text
);
