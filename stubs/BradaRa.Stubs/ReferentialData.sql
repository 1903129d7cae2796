-- Stand-in for the published referential (Database.db): a small extract of real catalogue entries (J2000 coordinates in degrees, visual magnitudes, distances in light years).

-- Parameters of the referential database only (the source database has its own PARAMETER table)
CREATE TABLE REF_PARAMETER (
    PAR_ID TEXT PRIMARY KEY,
    PAR_VALUE TEXT NULL
);

INSERT INTO REF_PARAMETER (PAR_ID, PAR_VALUE) VALUES ('REF_Version', '1');

-- Catalogues 2 and 7 are those whose names hold '-', '/' or ' ' (Sh2-155, LDN 1235): their system names drop them
INSERT INTO REF_CATALOG (CAT_ID, CAT_NAME, CAT_IMAGE, CAT_DIR, CAT_ORDER) VALUES
(1, 'Messier', NULL, 'Messier', 1),
(2, 'Sharpless', NULL, 'Sharpless', 5),
(3, 'NGC', NULL, 'NGC', 2),
(4, 'IC', NULL, 'IC', 3),
(5, 'Caldwell', NULL, 'Caldwell', 4),
(6, 'Barnard', NULL, 'Barnard', 6),
(7, 'Lynds (LDN)', NULL, 'LDN', 7);

INSERT INTO REF_QUADRANT (QUA_ID, QUA_NAME) VALUES
(1, 'NQ1'), (2, 'NQ2'), (3, 'NQ3'), (4, 'NQ4'),
(5, 'SQ1'), (6, 'SQ2'), (7, 'SQ3'), (8, 'SQ4');

INSERT INTO REF_SEASON (SEA_ID, SEA_NAME) VALUES
(1, 'Printemps'), (2, 'Été'), (3, 'Automne'), (4, 'Hiver');

INSERT INTO REF_TYPE (TYP_ID, TYP_NAME) VALUES
(1, 'Galaxie'),
(2, 'Nébuleuse en émission'),
(3, 'Nébuleuse par réflexion'),
(4, 'Nébuleuse planétaire'),
(5, 'Nébuleuse obscure'),
(6, 'Rémanent de supernova'),
(7, 'Amas ouvert'),
(8, 'Amas globulaire');

INSERT INTO REF_ZONE (ZON_ID, ZON_NAME) VALUES
(1, 'Circumpolaire'), (2, 'Boréale'), (3, 'Équatoriale'), (4, 'Australe');

INSERT INTO REF_CONSTELLATION (CON_ID, CON_LABEL, CON_LABELLATIN, CON_MAINSTAR, CON_DEC, CON_RA, SEA_ID, QUA_ID, ZON_ID) VALUES
('And', 'Andromède', 'Andromeda', 'Alpheratz', '+40°', '01h', 3, 1, 2),
('Aqr', 'Verseau', 'Aquarius', 'Sadalsuud', '-10°', '22h', 3, 8, 3),
('Aur', 'Cocher', 'Auriga', 'Capella', '+40°', '06h', 4, 2, 2),
('Cas', 'Cassiopée', 'Cassiopeia', 'Schedar', '+60°', '01h', 3, 1, 1),
('Cep', 'Céphée', 'Cepheus', 'Alderamin', '+70°', '22h', 3, 4, 1),
('Cnc', 'Cancer', 'Cancer', 'Al Tarf', '+20°', '09h', 1, 2, 3),
('CVn', 'Chiens de chasse', 'Canes Venatici', 'Cor Caroli', '+40°', '13h', 1, 3, 2),
('Cyg', 'Cygne', 'Cygnus', 'Deneb', '+40°', '20h', 2, 4, 2),
('Her', 'Hercule', 'Hercules', 'Kornephoros', '+30°', '17h', 2, 3, 2),
('Lyr', 'Lyre', 'Lyra', 'Véga', '+40°', '19h', 2, 4, 2),
('Mon', 'Licorne', 'Monoceros', 'Beta Monocerotis', '+00°', '07h', 4, 2, 3),
('Oph', 'Ophiuchus', 'Ophiuchus', 'Rasalhague', '-08°', '17h', 2, 7, 3),
('Ori', 'Orion', 'Orion', 'Rigel', '+05°', '05h', 4, 1, 3),
('Per', 'Persée', 'Perseus', 'Mirfak', '+45°', '03h', 3, 1, 2),
('Ser', 'Serpent', 'Serpens', 'Unukalhai', '+06°', '17h', 2, 3, 3),
('Sgr', 'Sagittaire', 'Sagittarius', 'Kaus Australis', '-25°', '19h', 2, 8, 4),
('Tau', 'Taureau', 'Taurus', 'Aldébaran', '+15°', '04h', 4, 1, 3),
('Tri', 'Triangle', 'Triangulum', 'Beta Trianguli', '+30°', '02h', 3, 1, 2),
('UMa', 'Grande Ourse', 'Ursa Major', 'Alioth', '+50°', '11h', 1, 2, 2),
('Vir', 'Vierge', 'Virgo', 'Spica', '-04°', '13h', 1, 7, 3),
('Vul', 'Petit Renard', 'Vulpecula', 'Anser', '+25°', '20h', 2, 4, 2);

INSERT INTO REF_TARGET (TAR_ID, TAR_NAME, TAR_MESSIER, TAR_NGC, TAR_IC, TAR_CALDWELL, TAR_SH2, TAR_RA, TAR_DEC, TAR_MAG, TAR_DISTANCE, CAT_ID, CON_ID, TYP_ID) VALUES
('M1', 'Nébuleuse du Crabe', 'M1', 'NGC1952', NULL, NULL, 'Sh2-244', 83.6331, 22.0145, 8.4, 6500, 1, 'Tau', 6),
('M8', 'Nébuleuse de la Lagune', 'M8', 'NGC6523', NULL, NULL, 'Sh2-25', 270.9042, -24.3867, 6.0, 4100, 1, 'Sgr', 2),
('M13', 'Amas d''Hercule', 'M13', 'NGC6205', NULL, NULL, NULL, 250.4218, 36.4599, 5.8, 22200, 1, 'Her', 8),
('M16', 'Nébuleuse de l''Aigle', 'M16', 'NGC6611', 'IC4703', NULL, 'Sh2-49', 274.7000, -13.8167, 6.0, 5700, 1, 'Ser', 2),
('M17', 'Nébuleuse Oméga', 'M17', 'NGC6618', NULL, NULL, 'Sh2-45', 275.1083, -16.1767, 6.0, 5500, 1, 'Sgr', 2),
('M20', 'Nébuleuse Trifide', 'M20', 'NGC6514', NULL, NULL, 'Sh2-30', 270.5958, -23.0300, 6.3, 4100, 1, 'Sgr', 2),
('M27', 'Nébuleuse de l''Haltère', 'M27', 'NGC6853', NULL, NULL, NULL, 299.9014, 22.7211, 7.5, 1360, 1, 'Vul', 4),
('M31', 'Galaxie d''Andromède', 'M31', 'NGC224', NULL, NULL, NULL, 10.6846, 41.2692, 3.44, 2537000, 1, 'And', 1),
('M33', 'Galaxie du Triangle', 'M33', 'NGC598', NULL, NULL, NULL, 23.4621, 30.6602, 5.72, 2730000, 1, 'Tri', 1),
('M42', 'Nébuleuse d''Orion', 'M42', 'NGC1976', NULL, NULL, NULL, 83.8221, -5.3911, 4.0, 1344, 1, 'Ori', 2),
('M44', 'Amas de la Crèche', 'M44', 'NGC2632', NULL, NULL, NULL, 130.1000, 19.9833, 3.7, 577, 1, 'Cnc', 7),
('M45', 'Les Pléiades', 'M45', NULL, NULL, NULL, NULL, 56.8500, 24.1167, 1.6, 444, 1, 'Tau', 7),
('M51', 'Galaxie du Tourbillon', 'M51', 'NGC5194', NULL, NULL, NULL, 202.4696, 47.1953, 8.4, 23000000, 1, 'CVn', 1),
('M57', 'Nébuleuse de l''Anneau', 'M57', 'NGC6720', NULL, NULL, NULL, 283.3962, 33.0292, 8.8, 2570, 1, 'Lyr', 4),
('M81', 'Galaxie de Bode', 'M81', 'NGC3031', NULL, NULL, NULL, 148.8883, 69.0653, 6.94, 11800000, 1, 'UMa', 1),
('M82', 'Galaxie du Cigare', 'M82', 'NGC3034', NULL, NULL, NULL, 148.9675, 69.6797, 8.41, 11500000, 1, 'UMa', 1),
('M101', 'Galaxie du Moulinet', 'M101', 'NGC5457', NULL, NULL, NULL, 210.8025, 54.3492, 7.86, 20900000, 1, 'UMa', 1),
('M104', 'Galaxie du Sombrero', 'M104', 'NGC4594', NULL, NULL, NULL, 189.9975, -11.6231, 8.0, 31100000, 1, 'Vir', 1),
('NGC281', 'Nébuleuse Pacman', NULL, 'NGC281', NULL, NULL, 'Sh2-184', 13.2471, 56.6219, 7.4, 9500, 3, 'Cas', 2),
('NGC891', NULL, NULL, 'NGC891', NULL, 'C23', NULL, 35.6392, 42.3492, 10.8, 30000000, 3, 'And', 1),
('NGC2237', 'Nébuleuse de la Rosette', NULL, 'NGC2237', NULL, 'C49', 'Sh2-275', 98.4375, 4.9983, 9.0, 5200, 3, 'Mon', 2),
('NGC6888', 'Nébuleuse du Croissant', NULL, 'NGC6888', NULL, 'C27', 'Sh2-105', 303.0292, 38.3550, 7.4, 5000, 3, 'Cyg', 2),
('NGC6960', 'Dentelles du Cygne (ouest)', NULL, 'NGC6960', NULL, 'C34', NULL, 311.4083, 30.7083, 7.0, 2400, 3, 'Cyg', 6),
('NGC6992', 'Dentelles du Cygne (est)', NULL, 'NGC6992', NULL, 'C33', NULL, 314.1000, 31.7167, 7.0, 2400, 3, 'Cyg', 6),
('NGC7000', 'Nébuleuse de l''Amérique du Nord', NULL, 'NGC7000', NULL, 'C20', 'Sh2-117', 314.7713, 44.5289, 4.0, 2590, 3, 'Cyg', 2),
('NGC7293', 'Nébuleuse de l''Hélice', NULL, 'NGC7293', NULL, 'C63', NULL, 337.4106, -20.8371, 7.6, 655, 3, 'Aqr', 4),
('NGC7635', 'Nébuleuse de la Bulle', NULL, 'NGC7635', NULL, 'C11', 'Sh2-162', 350.2013, 61.2017, 10.0, 7100, 3, 'Cas', 2),
('IC405', 'Nébuleuse de l''Étoile flamboyante', NULL, NULL, 'IC405', 'C31', 'Sh2-229', 79.0208, 34.4500, 6.0, 1500, 4, 'Aur', 2),
('IC434', 'Nébuleuse de la Tête de Cheval (région)', NULL, NULL, 'IC434', NULL, 'Sh2-277', 85.2500, -2.4500, 7.3, 1500, 4, 'Ori', 2),
('IC1396', 'Nébuleuse de la Trompe d''éléphant (région)', NULL, NULL, 'IC1396', NULL, 'Sh2-131', 324.7750, 57.5000, 3.5, 2400, 4, 'Cep', 2),
('IC1805', 'Nébuleuse du Cœur', NULL, NULL, 'IC1805', NULL, 'Sh2-190', 38.1750, 61.4500, 6.5, 7500, 4, 'Cas', 2),
('IC1848', 'Nébuleuse de l''Âme', NULL, NULL, 'IC1848', NULL, 'Sh2-199', 42.7958, 60.4019, 6.5, 7500, 4, 'Cas', 2),
('IC5146', 'Nébuleuse du Cocon', NULL, NULL, 'IC5146', 'C19', 'Sh2-125', 328.3500, 47.2667, 7.2, 3300, 4, 'Cyg', 2),
('C14', 'Double amas de Persée', NULL, 'NGC869', NULL, 'C14', NULL, 35.0000, 57.1333, 3.7, 7500, 5, 'Per', 7),
('C41', 'Les Hyades', NULL, NULL, NULL, 'C41', NULL, 66.7500, 15.8667, 0.5, 153, 5, 'Tau', 7),
('Sh2101', 'Nébuleuse de la Tulipe', NULL, NULL, NULL, NULL, 'Sh2-101', 300.0000, 35.2833, 9.0, 6000, 2, 'Cyg', 2),
('Sh2129', 'Nébuleuse de la Chauve-souris', NULL, NULL, NULL, NULL, 'Sh2-129', 317.9500, 59.9500, NULL, 2300, 2, 'Cep', 2),
('Sh2155', 'Nébuleuse de la Caverne', NULL, NULL, NULL, 'C9', 'Sh2-155', 344.2000, 62.6167, 7.7, 2400, 2, 'Cep', 2),
('Sh2240', 'Simeis 147', NULL, NULL, NULL, NULL, 'Sh2-240', 84.7500, 27.9833, NULL, 3000, 2, 'Tau', 6),
('B33', 'Nébuleuse de la Tête de Cheval', NULL, NULL, NULL, NULL, NULL, 85.2458, -2.4583, NULL, 1375, 6, 'Ori', 5),
('B72', 'Nébuleuse du Serpent', NULL, NULL, NULL, NULL, NULL, 260.8750, -23.6333, NULL, 650, 6, 'Oph', 5),
('LDN1235', 'Nébuleuse du Requin', NULL, NULL, NULL, NULL, NULL, 333.0000, 73.4000, NULL, 650, 7, 'Cep', 5),
('LDN1622', 'Nébuleuse du Croque-mitaine', NULL, NULL, NULL, NULL, NULL, 88.5958, 1.7667, NULL, 1300, 7, 'Ori', 5);
