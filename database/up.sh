#!/usr/bin/env bash
# Installs MariaDB if missing, starts it on 127.0.0.1:3306, creates the databases ralrolix and ralrolix_test
# (the tests' own, made fresh on every run) with their user, and loads schema.sql into both.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin -uroot ping >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || (mariadbd-safe --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for _ in $(seq 60); do mariadb-admin -uroot ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS ralrolix CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
DROP DATABASE IF EXISTS ralrolix_test;
CREATE DATABASE ralrolix_test CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'ralrolix'@'127.0.0.1' IDENTIFIED BY 'ralrolix';
GRANT ALL PRIVILEGES ON ralrolix.* TO 'ralrolix'@'127.0.0.1';
GRANT ALL PRIVILEGES ON ralrolix_test.* TO 'ralrolix'@'127.0.0.1';
SQL
if [ -f schema.sql ]; then
  mariadb -uroot ralrolix < schema.sql
  mariadb -uroot ralrolix_test < schema.sql
fi
echo "MariaDB ready on 127.0.0.1:3306 (databases ralrolix, ralrolix_test)"
