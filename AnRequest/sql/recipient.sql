-- Recipients read by RequestDetails.RECIPIENT_SQL; run as the schema's owner (Oracle or PostgreSQL).
CREATE TABLE RECIPIENT (recipient VARCHAR(200) NOT NULL PRIMARY KEY);
CREATE VIEW V_RECIPIENT AS SELECT recipient FROM RECIPIENT;
