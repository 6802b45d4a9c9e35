-- Sample database for the SQL Server stand-in: two tables and one foreign key.
create table Users(
    Id int identity(1,1) primary key,
    Name nvarchar(50) not null,
    Email varchar(100),
    Balance decimal(10,2),
    Created datetime
);

create table Orders(
    Id int identity(1,1) primary key,
    userId int references Users(Id),
    Total money,
    Paid bit
);
