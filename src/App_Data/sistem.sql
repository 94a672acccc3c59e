-- System database schema (sistem): users, menus and companies.
CREATE TABLE tb_kullanici (kullanicino smallint, kullanici_adi nvarchar(50), sifre nvarchar(50), subeno int);
CREATE TABLE tb_menu (firmano int, mno int, menu_adi nvarchar(100), goster tinyint);
CREATE TABLE tb_firma (firmano int, kodu nvarchar(50), tanim nvarchar(100), e_yazilim tinyint, e_arsiv tinyint);
INSERT INTO tb_firma (firmano, kodu, tanim, e_yazilim, e_arsiv) VALUES (1, 'ornek', 'ÖRNEK FİRMA', 0, 0);
INSERT INTO tb_kullanici (kullanicino, kullanici_adi, sifre, subeno) VALUES (1, 'petek', '', 0);
