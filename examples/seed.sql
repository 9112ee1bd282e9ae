-- What the example puts in that the library has no add call for: a user, two requests received
-- today (one handled, at level 2 in @donvi_id) and New Year's Day off.
INSERT INTO NguoiDung (nguoidung_id, nguoidung_ten, capdo_id, donvi_id) VALUES ('yte.cv1', N'Nguyễn Văn An', 2, @donvi_id);
INSERT INTO YeuCau (yeucau_id, donvi_id, linhvuc_id, yeucau_noidung, capdo_id, hinhthuc_id, kenhtn_id, loai_yc, nguoigoi_ten, nguoigoi_sdt, trangthai_id, tgian_tiepnhan, donvi_c1_id, donvi_c2_id)
VALUES ('YC0001', @donvi_id, @linhvuc_id, N'Bệnh viện quá tải', 2, 1, 1, 1, N'Trần Thị Bình', '0905123456', 99, GETDATE(), @donvi_id, @donvi_id);
INSERT INTO YeuCau (yeucau_id, donvi_id, linhvuc_id, yeucau_noidung, capdo_id, hinhthuc_id, kenhtn_id, loai_yc, nguoigoi_ten, nguoigoi_sdt, trangthai_id, tgian_tiepnhan, donvi_c1_id)
VALUES ('YC0002', @donvi_id, @linhvuc_id, N'Hỏi lịch tiêm chủng', 1, 2, 2, 2, N'Lê Văn Cường', '0914000111', 1, GETDATE(), @donvi_id);
INSERT INTO NgayNghi (ngay, ghichu) VALUES ('2027-01-01', N'Tết Dương lịch')
