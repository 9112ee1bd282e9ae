-- HotlineCore database: the tables and stored procedures the library calls.
-- Channels (kenhtn_id): 1 phone, 2 web. Statuses (trangthai_id) and levels (capdo_id) follow
-- HotlineEnum: a request is handled from DA_XU_LY (99) on.

CREATE TABLE DonVi (donvi_id INT IDENTITY(1,1) PRIMARY KEY, donvi_ten NVARCHAR(200), diachi NVARCHAR(300), sdt NVARCHAR(50), website NVARCHAR(200), donvi_cha_id INT DEFAULT 0, capdo_id INT DEFAULT 0, su_dung BIT DEFAULT 1);
CREATE TABLE NguoiDung (id INT IDENTITY(1,1) PRIMARY KEY, nguoidung_id NVARCHAR(50), matkhau NVARCHAR(100), nguoidung_ten NVARCHAR(200), capdo_id INT, donvi_id INT, lanhdao INT DEFAULT 0, khoa_acc INT DEFAULT 0);
CREATE TABLE AudioPermission (nguoidung_id NVARCHAR(50) PRIMARY KEY, allow_upload BIT DEFAULT 0, allow_download BIT DEFAULT 0, allow_delete BIT DEFAULT 0);
CREATE TABLE LinhVuc (linhvuc_id INT IDENTITY(1,1) PRIMARY KEY, linhvuc_ten NVARCHAR(200), su_dung BIT DEFAULT 1);
CREATE TABLE DonVi_LinhVuc (donvi_id INT, linhvuc_id INT);
CREATE TABLE YeuCau (yeucau_id NVARCHAR(50) PRIMARY KEY, donvi_id INT, linhvuc_id INT, yeucau_noidung NVARCHAR(4000), capdo_id INT DEFAULT 1, hinhthuc_id INT, kenhtn_id INT, loai_yc INT, tthc BIT DEFAULT 0, nguoigoi_ten NVARCHAR(200), nguoigoi_sdt NVARCHAR(20), doituong_id INT, nguoidung_c1_id INT, nguoidung_c2_id INT, nguoidung_c3_id INT, trangthai_id INT DEFAULT 1, noidung_c1_xuly NVARCHAR(4000), noidung_c2_xuly NVARCHAR(4000), noidung_c3_xuly NVARCHAR(4000), tgian_tiepnhan DATETIME, tgian_c2_xuly_tu DATETIME, tgian_c2_xuly_den DATETIME, tgian_c3_xuly_den DATETIME, tgian_c1_xuly DATETIME, tgian_c2_xuly DATETIME, tgian_c3_xuly DATETIME, tgian_c4_xuly DATETIME, donvi_c1_id INT, donvi_c2_id INT, donvi_c3_id INT, donvi_c4_id INT);
CREATE TABLE RequestProcessingLog (id INT IDENTITY(1,1) PRIMARY KEY, yeucau_id NVARCHAR(50), nguoidung_id INT, action_id INT, capdo_id INT, noidung NVARCHAR(4000), tgian DATETIME);
CREATE TABLE YeuCauWeb (ID INT IDENTITY(1,1) PRIMARY KEY, yeucau_id NVARCHAR(50), hoten NVARCHAR(200), sdt NVARCHAR(20), noidung NVARCHAR(4000), tgian DATETIME);
CREATE TABLE RedirectCalls (id INT IDENTITY(1,1) PRIMARY KEY, yeucau_id NVARCHAR(50), sdt NVARCHAR(20), donvi_id INT, c2_lineno NVARCHAR(20), c2_deviceid NVARCHAR(50), tgian_chuyen DATETIME, daxuly INT DEFAULT 0);
CREATE TABLE GhiAm (id INT IDENTITY(1,1) PRIMARY KEY, yeucau_id NVARCHAR(50), save_path NVARCHAR(500), ten_file NVARCHAR(200), file_size INT, record_time DATETIME, yyyymmdd INT, hhmmss INT, lno NVARCHAR(20), dno NVARCHAR(50), sdt NVARCHAR(20), id_nguoidung_upload NVARCHAR(50));
CREATE TABLE LyDo (lydo_id INT IDENTITY(1,1) PRIMARY KEY, lydo_ten NVARCHAR(500), nhom_id INT);
CREATE TABLE ThongTin (ten NVARCHAR(100) PRIMARY KEY, giatri NVARCHAR(2000));
CREATE TABLE NumberConfigs (name NVARCHAR(100) PRIMARY KEY, value INT);
CREATE TABLE NgayNghi (ngay DATE PRIMARY KEY, ghichu NVARCHAR(200));
GO

-- Units
CREATE PROCEDURE p_DonVi_DanhSach AS
SELECT donvi_id, donvi_ten, diachi, sdt, website, donvi_cha_id, capdo_id, su_dung FROM DonVi ORDER BY donvi_id
GO
CREATE PROCEDURE p_DonVi_TheoNguoiDung @nguoidung_id NVARCHAR(50) AS
SELECT d.donvi_id, d.donvi_ten, d.donvi_cha_id, d.capdo_id, d.su_dung FROM DonVi d
WHERE d.donvi_id IN (SELECT n.donvi_id FROM NguoiDung n WHERE n.nguoidung_id = @nguoidung_id) ORDER BY d.donvi_id
GO
CREATE PROCEDURE p_DonVi_TheoCapDo @capdo_id INT AS
SELECT donvi_id, donvi_ten, donvi_cha_id, capdo_id, su_dung FROM DonVi WHERE capdo_id = @capdo_id ORDER BY donvi_id
GO
CREATE PROCEDURE p_DonVi_SuDung_TheoCapDo @sudung BIT, @capdo_id INT AS
SELECT donvi_id, donvi_ten, donvi_cha_id, capdo_id, su_dung FROM DonVi WHERE su_dung = @sudung AND capdo_id = @capdo_id ORDER BY donvi_id
GO
CREATE PROCEDURE p_ThemDonVi @ten NVARCHAR(200), @diachi NVARCHAR(300), @sdt NVARCHAR(50), @website NVARCHAR(200), @dvcha INT, @capdo INT, @sudung BIT AS
INSERT INTO DonVi (donvi_ten, diachi, sdt, website, donvi_cha_id, capdo_id, su_dung) VALUES (@ten, @diachi, @sdt, @website, @dvcha, @capdo, @sudung)
GO
CREATE PROCEDURE p_donvi_sudung @dvid INT, @sudung BIT AS
UPDATE DonVi SET su_dung = @sudung WHERE donvi_id = @dvid
GO
CREATE PROCEDURE p_DonViGetByID @entid INT AS
SELECT donvi_id, donvi_ten, diachi, sdt, website, donvi_cha_id, capdo_id, su_dung FROM DonVi WHERE donvi_id = @entid
GO

-- Subject areas
CREATE PROCEDURE p_dsLinhVuc AS
SELECT linhvuc_id, linhvuc_ten FROM LinhVuc WHERE su_dung = 1 ORDER BY linhvuc_ten
GO
CREATE PROCEDURE p_ThemLV @ten NVARCHAR(200) AS
INSERT INTO LinhVuc (linhvuc_ten, su_dung) SELECT @ten, 1 WHERE NOT EXISTS (SELECT 1 FROM LinhVuc WHERE linhvuc_ten = @ten)
GO
CREATE PROCEDURE p_doiTenLV @kq INT OUTPUT, @id INT, @ten NVARCHAR(200) AS
UPDATE LinhVuc SET linhvuc_ten = @ten WHERE linhvuc_id = @id AND NOT EXISTS (SELECT 1 FROM LinhVuc WHERE linhvuc_ten = @ten AND linhvuc_id <> @id);
SET @kq = (SELECT COUNT(*) FROM LinhVuc WHERE linhvuc_id = @id AND linhvuc_ten = @ten)
GO
CREATE PROCEDURE p_linhvuc_sudung @lvid INT, @sudung BIT AS
UPDATE LinhVuc SET su_dung = @sudung WHERE linhvuc_id = @lvid
GO
CREATE PROCEDURE p_LinhVuc_DonVi @donviId INT AS
SELECT l.linhvuc_id, l.linhvuc_ten FROM LinhVuc l JOIN DonVi_LinhVuc dl ON dl.linhvuc_id = l.linhvuc_id
WHERE dl.donvi_id = @donviId ORDER BY l.linhvuc_ten
GO
CREATE PROCEDURE p_ThemDVLV @dvid INT, @lvid INT AS
INSERT INTO DonVi_LinhVuc (donvi_id, linhvuc_id) SELECT @dvid, @lvid
WHERE NOT EXISTS (SELECT 1 FROM DonVi_LinhVuc WHERE donvi_id = @dvid AND linhvuc_id = @lvid)
GO
CREATE PROCEDURE p_deleteDVLVByDonVi @dvid INT AS
DELETE FROM DonVi_LinhVuc WHERE donvi_id = @dvid
GO
CREATE PROCEDURE XoaLV @lvid INT AS
DELETE FROM LinhVuc WHERE linhvuc_id = @lvid
GO

-- Users and their rights
CREATE PROCEDURE p_NguoiDung_DanhSach @capdo_id INT, @donvi_id INT, @khoa_acc INT AS
SELECT id, nguoidung_id, nguoidung_ten, capdo_id, donvi_id, lanhdao, khoa_acc FROM NguoiDung
WHERE (@capdo_id = -1 OR capdo_id = @capdo_id) AND (@donvi_id = -1 OR donvi_id = @donvi_id) AND (@khoa_acc = -1 OR khoa_acc = @khoa_acc)
ORDER BY id
GO
CREATE PROCEDURE p_setPass @userUID INT, @passHash NVARCHAR(100) AS
UPDATE NguoiDung SET matkhau = @passHash WHERE id = @userUID
GO
CREATE PROCEDURE p_updateUserAudioPermission @id NVARCHAR(50), @allow_upload BIT, @allow_download BIT AS
INSERT INTO AudioPermission (nguoidung_id) SELECT @id WHERE NOT EXISTS (SELECT 1 FROM AudioPermission WHERE nguoidung_id = @id);
UPDATE AudioPermission SET allow_upload = @allow_upload, allow_download = @allow_download WHERE nguoidung_id = @id
GO
CREATE PROCEDURE isUserCanUploadAudio @nguoidung_id NVARCHAR(50) AS
SELECT CASE WHEN EXISTS (SELECT 1 FROM AudioPermission WHERE nguoidung_id = @nguoidung_id AND allow_upload = 1) THEN 1 ELSE 0 END AS allow_upload
GO
CREATE PROCEDURE getUserAudioPermission @nguoidung_id NVARCHAR(50) AS
SELECT allow_upload, allow_download, allow_delete FROM AudioPermission WHERE nguoidung_id = @nguoidung_id
GO

-- Requests and their processing
CREATE PROCEDURE p_yeucau_set_trangthai @yeucau_id NVARCHAR(50), @trangthai_id INT AS
UPDATE YeuCau SET trangthai_id = @trangthai_id WHERE yeucau_id = @yeucau_id
GO
CREATE PROCEDURE p_yeucau_da_thong_bao_kq_cho_nguoi_dan @yeucau_id NVARCHAR(50) AS
UPDATE YeuCau SET trangthai_id = 100 WHERE yeucau_id = @yeucau_id
GO
CREATE PROCEDURE p_add_request_process_action @requestID NVARCHAR(50), @userID INT, @actionID INT, @levelID INT, @content NVARCHAR(4000) AS
INSERT INTO RequestProcessingLog (yeucau_id, nguoidung_id, action_id, capdo_id, noidung, tgian) VALUES (@requestID, @userID, @actionID, @levelID, @content, GETDATE())
GO
CREATE PROCEDURE p_requests_getList_overdue_capdo_2 AS
SELECT yeucau_id, donvi_id, linhvuc_id, yeucau_noidung, capdo_id, trangthai_id, tgian_tiepnhan, tgian_c2_xuly_tu, tgian_c2_xuly_den FROM YeuCau
WHERE capdo_id = 2 AND trangthai_id < 99 AND tgian_c2_xuly_den < GETDATE() ORDER BY tgian_c2_xuly_den
GO
CREATE PROCEDURE p_requests_getList_overdue_capdo_3 AS
SELECT yeucau_id, donvi_id, linhvuc_id, yeucau_noidung, capdo_id, trangthai_id, tgian_tiepnhan, tgian_c3_xuly_den FROM YeuCau
WHERE capdo_id = 3 AND trangthai_id < 99 AND tgian_c3_xuly_den < GETDATE() ORDER BY tgian_c3_xuly_den
GO
CREATE PROCEDURE p_requests_getList_overdue_level_2 AS
EXEC p_requests_getList_overdue_capdo_2
GO
CREATE PROCEDURE p_requests_getList_overdue_level_3 AS
EXEC p_requests_getList_overdue_capdo_3
GO

-- Public portal: a section is a subject area, its pages hold ten handled requests each
CREATE PROCEDURE p_latestSections AS
SELECT l.linhvuc_id AS secid, l.linhvuc_ten AS ten, (SELECT COUNT(*) FROM YeuCau y WHERE y.linhvuc_id = l.linhvuc_id AND y.trangthai_id >= 99) AS soluong
FROM LinhVuc l WHERE l.su_dung = 1 AND EXISTS (SELECT 1 FROM YeuCau y WHERE y.linhvuc_id = l.linhvuc_id AND y.trangthai_id >= 99) ORDER BY l.linhvuc_ten
GO
CREATE PROCEDURE p_sectionLoadMore @secid INT, @segment INT AS
SELECT y.yeucau_id, y.yeucau_noidung, y.noidung_c1_xuly, y.tgian_tiepnhan, y.capdo_id, y.donvi_id, y.donvi_c1_id, y.donvi_c2_id, y.donvi_c3_id, y.donvi_c4_id FROM YeuCau y
WHERE y.linhvuc_id = @secid AND y.trangthai_id >= 99 AND y.tgian_tiepnhan IS NOT NULL
AND (SELECT COUNT(*) FROM YeuCau y2 WHERE y2.linhvuc_id = @secid AND y2.trangthai_id >= 99
     AND (y2.tgian_tiepnhan > y.tgian_tiepnhan OR (y2.tgian_tiepnhan = y.tgian_tiepnhan AND y2.yeucau_id > y.yeucau_id))) BETWEEN @segment * 10 AND @segment * 10 + 9
ORDER BY y.tgian_tiepnhan DESC, y.yeucau_id DESC
GO
CREATE PROCEDURE p_latestListOfAcceptedRequest AS
SELECT y.yeucau_id, y.yeucau_noidung, y.trangthai_id, y.tgian_tiepnhan, y.capdo_id AS capdo, y.donvi_id, y.donvi_c1_id, y.donvi_c2_id, y.donvi_c3_id, y.donvi_c4_id FROM YeuCau y
WHERE y.tgian_tiepnhan IS NOT NULL AND (SELECT COUNT(*) FROM YeuCau y2 WHERE y2.tgian_tiepnhan > y.tgian_tiepnhan OR (y2.tgian_tiepnhan = y.tgian_tiepnhan AND y2.yeucau_id > y.yeucau_id)) < 10
ORDER BY y.tgian_tiepnhan DESC, y.yeucau_id DESC
GO
CREATE PROCEDURE p_GetRequestByPhoneAndCode @phone NVARCHAR(20), @code NVARCHAR(50) AS
SELECT yeucau_id, yeucau_noidung, noidung_c1_xuly, trangthai_id, tgian_tiepnhan, capdo_id AS capdo, donvi_id, donvi_c1_id, donvi_c2_id, donvi_c3_id, donvi_c4_id FROM YeuCau
WHERE nguoigoi_sdt = @phone AND yeucau_id = @code
GO

-- Phone calls and redirected calls
CREATE PROCEDURE p_dsDangChuyenCuocGoiTheoDonVi @donvi_id INT AS
SELECT r.id, r.yeucau_id, r.sdt, r.donvi_id, r.c2_lineno, r.c2_deviceid, r.tgian_chuyen, y.yeucau_noidung FROM RedirectCalls r LEFT JOIN YeuCau y ON y.yeucau_id = r.yeucau_id
WHERE r.donvi_id = @donvi_id AND r.daxuly = 0 ORDER BY r.tgian_chuyen
GO
CREATE PROCEDURE p_closeRedirectIfNeed @yeucau_id NVARCHAR(50) AS
UPDATE RedirectCalls SET daxuly = 1 WHERE yeucau_id = @yeucau_id AND daxuly = 0
AND EXISTS (SELECT 1 FROM YeuCau WHERE yeucau_id = @yeucau_id AND trangthai_id >= 99)
GO
CREATE PROCEDURE p_get_request_redirect_info @yeucau_id NVARCHAR(50) AS
SELECT id, yeucau_id, sdt, donvi_id, c2_lineno, c2_deviceid, tgian_chuyen, daxuly FROM RedirectCalls WHERE yeucau_id = @yeucau_id
GO
CREATE PROCEDURE p_get_phone_requests @date DATE AS
SELECT yeucau_id, nguoigoi_ten, nguoigoi_sdt, yeucau_noidung, trangthai_id, tgian_tiepnhan FROM YeuCau
WHERE kenhtn_id = 1 AND CAST(tgian_tiepnhan AS DATE) = @date ORDER BY tgian_tiepnhan
GO
CREATE PROCEDURE p_get_requests_phonecall_between @from DATETIME, @to DATETIME AS
SELECT yeucau_id AS id, nguoigoi_sdt, yeucau_noidung, trangthai_id, tgian_tiepnhan FROM YeuCau
WHERE kenhtn_id = 1 AND tgian_tiepnhan BETWEEN @from AND @to ORDER BY tgian_tiepnhan
GO
CREATE PROCEDURE p_request_has_redirect_call @yeucau_id NVARCHAR(50), @has_redirect INT OUTPUT AS
SET @has_redirect = (SELECT CASE WHEN EXISTS (SELECT 1 FROM RedirectCalls WHERE yeucau_id = @yeucau_id) THEN 1 ELSE 0 END)
GO
CREATE PROCEDURE p_request_count_audio @yeucau_id NVARCHAR(50), @nFiles INT OUTPUT AS
SET @nFiles = (SELECT COUNT(*) FROM GhiAm WHERE yeucau_id = @yeucau_id)
GO

-- Call recordings: a recording's id is its cache id, the name of its file on disk
CREATE PROCEDURE p_add_new_recorded_audio_info @save_path NVARCHAR(500), @ten_file NVARCHAR(200), @file_size INT, @record_time DATETIME, @lno NVARCHAR(20), @dno NVARCHAR(50), @sdt NVARCHAR(20) AS
INSERT INTO GhiAm (save_path, ten_file, file_size, record_time, yyyymmdd, lno, dno, sdt)
VALUES (@save_path, @ten_file, @file_size, @record_time, YEAR(@record_time) * 10000 + MONTH(@record_time) * 100 + DAY(@record_time), @lno, @dno, @sdt)
GO
CREATE PROCEDURE p_add_new_recorded_audio_info_v2 @save_path NVARCHAR(500), @ten_file NVARCHAR(200), @file_size INT, @record_time DATETIME, @yyyymmdd INT, @hhmmss INT, @lno NVARCHAR(20), @dno NVARCHAR(50), @sdt NVARCHAR(20) AS
INSERT INTO GhiAm (save_path, ten_file, file_size, record_time, yyyymmdd, hhmmss, lno, dno, sdt)
VALUES (@save_path, @ten_file, @file_size, @record_time, @yyyymmdd, @hhmmss, @lno, @dno, @sdt)
GO
CREATE PROCEDURE p_request_addAudioInfo_andBinding @yeucau_id NVARCHAR(50), @save_path NVARCHAR(500), @ten_file NVARCHAR(200), @file_size INT, @record_time DATETIME, @yyyymmdd INT, @hhmmss INT, @lno NVARCHAR(20), @dno NVARCHAR(50), @sdt NVARCHAR(20) AS
INSERT INTO GhiAm (yeucau_id, save_path, ten_file, file_size, record_time, yyyymmdd, hhmmss, lno, dno, sdt)
VALUES (@yeucau_id, @save_path, @ten_file, @file_size, @record_time, @yyyymmdd, @hhmmss, @lno, @dno, @sdt)
GO
-- An unbound recording belongs to the caller's last phone request received on the recording's
-- day, at or before the recording time.
CREATE PROCEDURE p_audio_check_and_match AS
UPDATE GhiAm SET yeucau_id = (SELECT MAX(y.yeucau_id) FROM YeuCau y WHERE y.kenhtn_id = 1 AND y.nguoigoi_sdt = GhiAm.sdt
    AND CAST(y.tgian_tiepnhan AS DATE) = CAST(GhiAm.record_time AS DATE) AND y.tgian_tiepnhan <= GhiAm.record_time
    AND NOT EXISTS (SELECT 1 FROM YeuCau y2 WHERE y2.kenhtn_id = 1 AND y2.nguoigoi_sdt = GhiAm.sdt AND CAST(y2.tgian_tiepnhan AS DATE) = CAST(GhiAm.record_time AS DATE)
        AND y2.tgian_tiepnhan <= GhiAm.record_time AND y2.tgian_tiepnhan > y.tgian_tiepnhan))
WHERE yeucau_id IS NULL
GO
CREATE PROCEDURE p_audio_check_and_match_v2 AS
UPDATE GhiAm SET yeucau_id = (SELECT MAX(y.yeucau_id) FROM YeuCau y WHERE y.kenhtn_id = 1 AND y.nguoigoi_sdt = GhiAm.sdt
    AND YEAR(y.tgian_tiepnhan) * 10000 + MONTH(y.tgian_tiepnhan) * 100 + DAY(y.tgian_tiepnhan) = GhiAm.yyyymmdd AND y.tgian_tiepnhan <= GhiAm.record_time
    AND NOT EXISTS (SELECT 1 FROM YeuCau y2 WHERE y2.kenhtn_id = 1 AND y2.nguoigoi_sdt = GhiAm.sdt
        AND YEAR(y2.tgian_tiepnhan) * 10000 + MONTH(y2.tgian_tiepnhan) * 100 + DAY(y2.tgian_tiepnhan) = GhiAm.yyyymmdd
        AND y2.tgian_tiepnhan <= GhiAm.record_time AND y2.tgian_tiepnhan > y.tgian_tiepnhan))
WHERE yeucau_id IS NULL
GO
CREATE PROCEDURE p_upload_yeucau_audio @yeucau_id NVARCHAR(50), @save_path NVARCHAR(500), @ten_file NVARCHAR(200), @file_size INT, @id_nguoidung_upload NVARCHAR(50), @cache_id INT OUTPUT AS
INSERT INTO GhiAm (yeucau_id, save_path, ten_file, file_size, record_time, id_nguoidung_upload) VALUES (@yeucau_id, @save_path, @ten_file, @file_size, GETDATE(), @id_nguoidung_upload);
SET @cache_id = (SELECT MAX(id) FROM GhiAm WHERE yeucau_id = @yeucau_id)
GO
CREATE PROCEDURE p_getListMissAudio AS
SELECT y.yeucau_id, y.nguoigoi_sdt, y.tgian_tiepnhan FROM YeuCau y
WHERE y.kenhtn_id = 1 AND NOT EXISTS (SELECT 1 FROM GhiAm g WHERE g.yeucau_id = y.yeucau_id) ORDER BY y.tgian_tiepnhan
GO
CREATE PROCEDURE p_request_getAudioFileInfo @yeucau_id NVARCHAR(50) AS
SELECT id AS cache_id, save_path, ten_file, file_size, record_time FROM GhiAm WHERE yeucau_id = @yeucau_id ORDER BY id
GO
CREATE PROCEDURE p_get_phone_request_audios @ycid NVARCHAR(50) AS
SELECT id AS cache_id, save_path, ten_file, file_size, record_time, lno, dno, sdt FROM GhiAm WHERE yeucau_id = @ycid ORDER BY record_time
GO

-- Reasons
CREATE PROCEDURE p_lydoTheoNhom @nhomid INT AS
SELECT lydo_id, lydo_ten FROM LyDo WHERE nhom_id = @nhomid ORDER BY lydo_id
GO

-- Statistics of the requests received from @dayfrom to @dayto
CREATE PROCEDURE p_thongke_solieu_tndn_hinhthuc @dayfrom DATE, @dayto DATE AS
SELECT hinhthuc_id, COUNT(*) AS soluong FROM YeuCau WHERE CAST(tgian_tiepnhan AS DATE) BETWEEN @dayfrom AND @dayto GROUP BY hinhthuc_id ORDER BY hinhthuc_id
GO
CREATE PROCEDURE p_thongke_solieu_tndn_lyc @dayfrom DATE, @dayto DATE AS
SELECT loai_yc, COUNT(*) AS soluong FROM YeuCau WHERE CAST(tgian_tiepnhan AS DATE) BETWEEN @dayfrom AND @dayto GROUP BY loai_yc ORDER BY loai_yc
GO
CREATE PROCEDURE p_thongke_solieu_tndn_tthc @dayfrom DATE, @dayto DATE AS
SELECT tthc, COUNT(*) AS soluong FROM YeuCau WHERE CAST(tgian_tiepnhan AS DATE) BETWEEN @dayfrom AND @dayto GROUP BY tthc ORDER BY tthc
GO
CREATE PROCEDURE p_thongke_solieu_tndn_capdo @dayfrom DATE, @dayto DATE AS
SELECT capdo_id, COUNT(*) AS soluong FROM YeuCau WHERE CAST(tgian_tiepnhan AS DATE) BETWEEN @dayfrom AND @dayto GROUP BY capdo_id ORDER BY capdo_id
GO
CREATE PROCEDURE p_thongke_solieu_tndn_donvi @dayfrom DATE, @dayto DATE AS
SELECT y.donvi_id, d.donvi_ten, COUNT(*) AS soluong FROM YeuCau y LEFT JOIN DonVi d ON d.donvi_id = y.donvi_id
WHERE CAST(y.tgian_tiepnhan AS DATE) BETWEEN @dayfrom AND @dayto GROUP BY y.donvi_id, d.donvi_ten ORDER BY y.donvi_id
GO
CREATE PROCEDURE p_thongke_solieu_tndn_linhvuc @dayfrom DATE, @dayto DATE AS
SELECT y.linhvuc_id, l.linhvuc_ten, COUNT(*) AS soluong FROM YeuCau y LEFT JOIN LinhVuc l ON l.linhvuc_id = y.linhvuc_id
WHERE CAST(y.tgian_tiepnhan AS DATE) BETWEEN @dayfrom AND @dayto GROUP BY y.linhvuc_id, l.linhvuc_ten ORDER BY y.linhvuc_id
GO
CREATE PROCEDURE p_thongke_theo_linhvucV2 @donvi_id INT, @ngaytu DATE, @ngayden DATE AS
SELECT l.linhvuc_id, l.linhvuc_ten, COUNT(*) AS soluong, SUM(CASE WHEN y.trangthai_id >= 99 THEN 1 ELSE 0 END) AS daxuly
FROM YeuCau y JOIN LinhVuc l ON l.linhvuc_id = y.linhvuc_id
WHERE y.donvi_id = @donvi_id AND CAST(y.tgian_tiepnhan AS DATE) BETWEEN @ngaytu AND @ngayden GROUP BY l.linhvuc_id, l.linhvuc_ten ORDER BY l.linhvuc_ten
GO

-- Site information
CREATE PROCEDURE p_getSiteInfo @key NVARCHAR(100), @val NVARCHAR(2000) OUTPUT AS
SET @val = (SELECT giatri FROM ThongTin WHERE ten = @key)
GO

-- Days off
CREATE PROCEDURE p_listDayOffBetween @fromDay DATE, @toDay DATE AS
SELECT YEAR(ngay) AS [year], MONTH(ngay) AS [month], DAY(ngay) AS [day] FROM NgayNghi WHERE CAST(ngay AS DATE) BETWEEN @fromDay AND @toDay ORDER BY ngay
GO
